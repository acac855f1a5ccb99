using System.Collections;
using System.Collections.Generic;
using System.Data;

using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.ISM.Main.Interface;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
    public class IsmHierarchy : IIsmHierarchy
    {
        /// <summary>
        /// For a country name option the first child is used in its place, or null when it has
        /// none; every other option is returned as it is.
        /// </summary>
        public virtual IHierarchOption GetHierachyOptions(IHierarchOption hierOption)
        {
            if (hierOption.Name == "Country Name")
            {
                if (hierOption.Children.Count == 0) return null;
                var hierachOptions = hierOption.Children as Main.Base.HierarchOptionCollection;
                return hierachOptions[0];
            }
            return hierOption;
          }
        

        /// <summary>
        /// Does nothing here; derived classes may add the ancestor to the name-value table.
        /// </summary>
        public virtual void AddAncestor(IHierarchOption hierarchyOption, string ancestor, ref Hashtable namesValues)
        {

        }

        /// <summary>
        /// Adds no columns here; regions with custom metadata tables add theirs.
        /// </summary>
        public virtual void SetCustomTable(DataTable table)
        {
        }

        /// <summary>
        /// Fills nothing here; regions fill the columns they added in SetCustomTable.
        /// </summary>
        public virtual void AddValueMetaData(DataRow row, SortedList<long, List<IEctdMetadata>> groupMetaData)
        {
        }
    }
}
