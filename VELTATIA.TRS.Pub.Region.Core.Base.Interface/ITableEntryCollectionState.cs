/*
 * Context for a table entry collection: display mode, owning table, and the entries DataSet.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System.Data;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface ITableEntryCollectionState
    {
        bool DisplayMode { get; }

        ITableNode OwnerTable { get; }

        DataSet TableEntriesDataSet { get; }
    }
}
