using System.Xml;

namespace MonitorCommon.Xml {
    /// <summary>
    /// A patient's AppData file.
    /// </summary>
    public class PatientAppData : PatientDocument {
        public PatientAppData(XmlDocument document) : base(document) {
        }
    }
}
