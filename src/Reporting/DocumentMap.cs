using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using r2Common.Fields;

namespace Velneto.RISr2.r2Common.Reporting
{
    /// <summary>
    /// Finalization states of a report.
    /// </summary>
    public enum ReportFinalizationState
    {
        FINALIZED_REPORT = 1
    }

    /// <summary>
    /// The map of a report document's fields.
    /// </summary>
    public class DocumentMap
    {
        public DocumentMap()
        {
            Fields = new List<Field>();
        }

        /// <summary>
        /// The fields, in map order.
        /// </summary>
        public List<Field> Fields { get; set; }

        /// <summary>
        /// The user input fields among the fields.
        /// </summary>
        [XmlIgnore]
        public List<UserInputField> UserInputs
        {
            get { return Fields.OfType<UserInputField>().ToList(); }
        }

        /// <summary>
        /// The whole finalized document as RTF, where the configuration asks for it.
        /// </summary>
        public string RTFComplete { get; set; }

        /// <summary>
        /// The fields of exactly the given type with the given name.
        /// </summary>
        public List<Field> GetFieldsByName(string name, Type type)
        {
            return Fields.Where(field => field.Name == name && field.GetType() == type).ToList();
        }

        /// <summary>
        /// Every field with the given name.
        /// </summary>
        public List<Field> GetFieldByName(string name)
        {
            return Fields.Where(field => field.Name == name).ToList();
        }

        /// <summary>
        /// Makes the map final: every field approved now is no longer editable.
        /// </summary>
        public void FinalizeMap()
        {
            foreach (Field field in Fields.Where(field => field.Approved))
            {
                field.Editable = false;
            }
        }

        public string Serialize()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(DocumentMap)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static DocumentMap Deserialize(string map)
        {
            using (StringReader reader = new StringReader(map))
            {
                return (DocumentMap)new XmlSerializer(typeof(DocumentMap)).Deserialize(reader);
            }
        }
    }
}
