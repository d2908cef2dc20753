namespace SylaRix
{
    /// <summary>
    /// No members; the class holds no state and defines no behaviour.
    /// </summary>
    internal class clsTermConfiguration
    {               
        public clsTermConfiguration()
        {
        }
    }
}
