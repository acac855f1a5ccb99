using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Wird zur Fehlerbehandlung benutzt, Fehlermeldung des DMS oder ein freier Text
    /// </summary>
    [DataContract]
    public class DmsFault
    {
        /// <summary>
        /// Text der Fehlermeldung des DMS
        /// </summary>
        [DataMember]
        public string DmsMessage { get; set; }
    }
}
