namespace CaltaZo.Operations
{
    /// <summary>
    /// Bitácora que recibe localFunctions al crearse. localFunctions no llama ningún miembro.
    /// </summary>
    internal interface ILogger
    {
    }
}
