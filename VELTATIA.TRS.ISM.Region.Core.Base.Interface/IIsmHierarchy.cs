using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.ISM.Main.Interface;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Interface
{
    /// <summary>
    /// What a region adds to the ISM hierarchy: its options, ancestors, custom metadata columns
    /// and their values.
    /// </summary>
    public interface IIsmHierarchy
    {
        IHierarchOption GetHierachyOptions(IHierarchOption hierOption);

        void AddAncestor(IHierarchOption hierarchyOption, string ancestor, ref Hashtable namesValues);

        /// <summary>
        /// Adds the region's custom metadata columns to the report table.
        /// </summary>
        void SetCustomTable(DataTable table);

        /// <summary>
        /// Fills the region's custom metadata columns of the row from the metadata grouped by node
        /// group key.
        /// </summary>
        void AddValueMetaData(DataRow row, SortedList<long, List<IEctdMetadata>> groupMetaData);
    }
}
