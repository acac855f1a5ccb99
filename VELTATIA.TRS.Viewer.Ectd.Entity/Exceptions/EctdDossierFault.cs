/*
 * Data-contract fault for eCTD dossier errors that only passes its message to BaseFault.
 */
using VELTATIA.TRS.Viewer.Entity.Exceptions;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.Exceptions
{
    [DataContract]
    public class EctdDossierFault : BaseFault
    {
        public EctdDossierFault(string message) : base(message) { }
    }
}
