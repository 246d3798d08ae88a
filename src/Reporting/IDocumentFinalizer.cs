namespace Velneto.RISr2.Lib.Reporting
{
    /// <summary>
    /// Finalizes a stored report document.
    /// </summary>
    public interface IDocumentFinalizer
    {
        void FinalizeReport();
    }
}
