namespace Velneto.RISr2.Datastore.WebReference
{
    /// <summary>
    /// The details of an auto text, as the data service returns them.
    /// </summary>
    public class AutoTextDetails
    {
        /// <summary>
        /// The auto text's document.
        /// </summary>
        public byte[] Doc { get; set; }
    }
}
