using System.Xml;

namespace MonitorCommon.Xml {
    /// <summary>
    /// A patient's context file.
    /// </summary>
    public class PatientContext : PatientDocument {
        public PatientContext(XmlDocument document) : base(document) {
        }
    }
}
