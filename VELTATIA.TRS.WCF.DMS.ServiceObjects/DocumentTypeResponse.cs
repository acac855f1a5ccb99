/*
 * Returns one domain DocumentType, named through an alias, as Result; the value constructor
 * assigns it after chaining to the parameterless constructor.
 */
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using documentTypeDom = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public class DocumentTypeResponse : ResponseBase
    {
        public documentTypeDom Result { get; set; }

        public DocumentTypeResponse() : base()
        {
        }

        public DocumentTypeResponse(documentTypeDom res) : this()
        {
            Result = res;
        }
    }
}
