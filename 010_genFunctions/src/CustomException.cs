using System;

namespace genFunctions
{
    /// <summary>
    /// Exception the library throws for its own failures (errorLog: incomplete connection data,
    /// table creation, insert), so its callers can tell them from framework exceptions.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }
}
