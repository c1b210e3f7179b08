using System.Xml;
using MonitorCommon.Data;

namespace MonitorCommon.Xml {
    /// <summary>
    /// A patient's loaded XML file, read through its root element.
    /// </summary>
    public abstract class PatientDocument : XmlObject {
        private readonly XmlDocument _document;

        protected PatientDocument(XmlDocument document) : base(document.DocumentElement) {
            _document = document;
        }

        /// <summary>
        /// The root's Id attribute: the patient id that prefixes the file name.
        /// </summary>
        public string Id {
            get {
                return getAttribute("Id");
            }
        }

        /// <summary>
        /// The document's XML text, as it is saved.
        /// </summary>
        public string getData() {
            return _document.OuterXml;
        }
    }
}
