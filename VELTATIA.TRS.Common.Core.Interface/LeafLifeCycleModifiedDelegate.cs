/*
 * Callback signature taking the leaf whose life cycle was modified.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public delegate void LeafLifeCycleModifiedDelegate(ILeafObject leaf);
}
