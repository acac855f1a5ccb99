/*
 * Carries one DMS attribute as Result; the value constructor chains to the parameterless one,
 * which chains to the base.
 */
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects{
    public class DmsAttributeResponse : ResponseBase {
        public DmsAttribute Result { get; set; }

        public DmsAttributeResponse() : base(){
		
        }

        public DmsAttributeResponse(DmsAttribute res) : this(){
            Result = res;
        }
    }
}
