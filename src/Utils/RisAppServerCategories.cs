namespace Velneto.RISr2.r2Common.Utils
{
    /// <summary>
    /// The log categories of the application server.
    /// </summary>
    public static class RisAppServerCategories
    {
        public const string FinalizationManager = "FinalizationManager";
    }
}
