using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Operations on groups of pub nodes and lookups.
	/// </summary>
	public interface IPubNodeHelper
	{
		#region methods

		/// <summary>
		/// Select a pubnode by node id.
		/// </summary>
		/// <param name="nodekey">Node id.</param>
		/// <returns>PubNode object</returns>
		IPubNode GetNode(long nodekey);

        /// <summary>
        /// Works out the volume and sort order for a node being added as a child or a sibling of
        /// the target; the volume comes back through out.
        /// </summary>
        IPubNode SetVolAndSortOrder(bool addAsChild, IPubNode targetNode, IPubNode nodeAdding, out IVolume volume);
		/// <summary>
		/// Inserts many nodes at once under parentNode; logAuditTrail controls whether audit
		/// entries are written.
		/// </summary>
		void BulkInsertDb(ref IPubNode[] nodes, IPubNode parentNode, bool logAuditTrail);
		void BulkInsertDb(ref System.Collections.SortedList nodesToInsert , IPubNode parentNode, bool logAuditTrail);
        /// <summary>
        /// Updates many nodes at once; user defaults to empty.
        /// </summary>
        void BulkUpdateDb(IPubNode[] nodesToUpdate, bool logAuditTrail, string user="");
        void BulkUpdateDb(System.Collections.SortedList nodesToUpdate, bool logAuditTrail, string user="");
		/// <summary>
		/// Updates the volumes for a table of nodes.
		/// </summary>
		void BulkUpdateDbForVolumes( Hashtable nodesVolumeToUpdate);

		#endregion methods
	} //end IPubNodeHelper
} //end namespace VELTATIA.TRS.Common.Core.Interface
