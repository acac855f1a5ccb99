using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Application that owns submissions and resolves the current form of a leaf.
	/// </summary>
	public interface IApplication : INamedObject
	{
		void UpdateApplicationInfo(string name, string description);
		System.Collections.CollectionBase Submissions{get;set;}
		/// <summary>
		/// Leaf IDs are preserved unless the caller passes false.
		/// </summary>
		ILeafObject GetModifiedLeaf(ILeafObject leaf, bool isPreserveLeafID = true);
		ILeafObject GetModifiedLeafByHref(ILeafObject leaf);
		ILeafObject GetLeaf(long leafNodeKey, ILeafObject refLeaf);
		/// <summary>
		/// The leaf with that key in the opened submissions, or null.
		/// </summary>
		ILeafObject GetLeaf(long leafNodeKey);
		IList<ILeafObject> GetLeaves(Dictionary<long, string> leaves, ILeafObject refLeaf);
		/// <summary>
		/// The leaves with those keys in the opened submissions; keys of no leaf are left out.
		/// </summary>
		IList<ILeafObject> GetLeaves(Dictionary<long, string> leaves);
	}
}
