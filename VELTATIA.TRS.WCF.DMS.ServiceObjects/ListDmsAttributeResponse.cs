/*
 * Returns a list of DmsAttribute values; the value constructor chains to the parameterless one, so
 * base construction runs before assignment.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects{
    public class ListDmsAttributeResponse : ResponseBase {
        public IList<DmsAttribute> Result {
            get;
            set;
        }

        public ListDmsAttributeResponse() : base(){
			
        }

        public ListDmsAttributeResponse(IList<DmsAttribute> res) : this(){
            Result = res;
        }
    }
}
