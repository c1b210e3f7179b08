/*
 * Data types for patient files. XmlObject wraps an XmlElement and reads or writes its attributes
 * as strings, booleans and invariant-culture date offsets. PatientData holds raw file bytes with
 * their info, and PatientFile points at the context and AppData files on disk. PatientInfo is the
 * XML-serialized description of a patient.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace MonitorCommon.Data {
    public class XmlObject {
        private readonly System.Xml.XmlElement element;

        protected XmlObject(System.Xml.XmlElement element) {
            this.element = element;
        }

        protected void setAttribute(string name, string value) {
            element.SetAttribute(name, value);
        }

        protected string getAttribute(string name) {
            return element.GetAttribute(name);
        }

        protected bool getAttributeBoolean(string name) {
            // bool.Parse accepts only "True" or "False" in any letter case, with surrounding
            // whitespace allowed. Any other text throws a FormatException.
            return bool.Parse(getAttribute(name));
        }

        protected void setAttributeBoolean(string name, bool value) {
            setAttribute(name, value.ToString());
        }

        protected System.DateTimeOffset getDateTimeOffsetAttribute(string name) {
            // Parse and write both use the invariant culture, so a value written on one machine
            // reads back the same on another, whatever the regional settings.
            return System.DateTimeOffset.Parse(getAttribute(name),System.Globalization.CultureInfo.InvariantCulture);
        }

        protected void setDateTimeOffsetAttribute(string name, System.DateTimeOffset value) {
            setAttribute(name ,value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        protected System.Xml.XmlElement selectNode(string xpath) {
            // If nothing matches, the result is null. The cast throws if the XPath selects a node
            // that is not an element, such as an attribute.
            return (System.Xml.XmlElement)element.SelectSingleNode(xpath);
        }
    }

    public class PatientData {

        public byte[] ContextFile {
            get;
            set;
        }

        public byte[] DataFile {
            get;
            set;
        }

        public PatientInfo PatientInfo {
            get;
            set;
        }
    }

    public class PatientFile{
        public FileInfo ContextFile { get; set; }
        public FileInfo DataFile { get; set; }
        /// <summary>
        /// DexcomUtils sets this from the AppData file's last write time in UTC.
        /// </summary>
        public System.DateTime DataLastUpdate { get; set; }
        public string Id { get; set; }

        public override string ToString(){
            // Returns Id alone, so lists and logs show just the patient id.
            return Id;
        }
    }


    [Serializable]
    [XmlSerializerAssembly("MonitorCommon.XmlSerializers")]
    public class PatientInfo {
        

        #region XML serialized properties

        public string DataFileName { get; set; }
        public string ContextFileName { get; set; }
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string LastUpdate { get; set; }
        #endregion

        public string GetMetaFileName() {
            // Example: Id "42" gives "42.meta.xml".
            return Id + ".meta.xml";
        }
    }
}
