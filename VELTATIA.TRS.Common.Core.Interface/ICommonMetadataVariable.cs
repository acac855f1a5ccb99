/*
 * Single operation that saves a named metadata value with an order into a node group.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ICommonMetadataVariable
	{
		void SaveMetadata(IMetaData md, INodeGroup ng, string dataName, string newValue, long order);
	}
}
