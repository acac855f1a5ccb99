/*
 * Sets a publication node's attributes from DMS content or a DMS object, resolves a DMS attribute
 * through a publisher mapping table, and returns an object's mapped attributes as a Hashtable.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IAttributeMappingUtilities
    {
        void SetNodeAttributes(IPubNode node, DmsContent sourceContent);
        void SetNodeAttributes(IPubNode node, DmsObject dmsObject);
        void ResolveDMSAttribute(Hashtable publisherMappingTable, DmsObject dmsObject, IPubNode node);
        Hashtable GetMappedAttributes(DmsObject dmsObject);
    }
}
