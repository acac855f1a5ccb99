/*
 * Contract for attribute value mappings backed by a WCF domain object; lists can be fetched whole
 * or by a map key, and the repository is exposed read-only.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IAttributeValueMapping : INamedObject, Common.Data.Interface.IWCFObject<global::VELTATIA.TRS.Common.Data.Domain.VelvovoAttrvaluemapping>
	{
		CollectionBase GetAttributeValueMappingList();
		CollectionBase GetAttributeValueMappingList(long mapKey);
		IDBAttrValueMappingRepository AttrValueMappingRepository {get;}
	}
}
