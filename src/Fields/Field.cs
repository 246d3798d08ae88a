using System.Xml.Serialization;

namespace r2Common.Fields
{
    /// <summary>
    /// A field of a report's document map. Its area in the document is the bookmark named
    /// "START" followed by its Id.
    /// </summary>
    [XmlInclude(typeof(InternalField))]
    [XmlInclude(typeof(UserInputField))]
    [XmlInclude(typeof(DataField))]
    [XmlInclude(typeof(JumpPointField))]
    public abstract class Field
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The text shown for the field when the report was edited.
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// The field's text as written back from the document.
        /// </summary>
        public string ReportText { get; set; }

        public bool Approved { get; set; }

        public bool Editable { get; set; }
    }

    /// <summary>
    /// A field the system keeps for itself, such as the Body, the Images or an Addendum area.
    /// </summary>
    public class InternalField : Field
    {
    }

    /// <summary>
    /// A field whose text the user types.
    /// </summary>
    public class UserInputField : Field
    {
    }

    /// <summary>
    /// A field filled from data.
    /// </summary>
    public class DataField : Field
    {
    }

    /// <summary>
    /// A place the editor's cursor jumps to.
    /// </summary>
    public class JumpPointField : Field
    {
    }
}
