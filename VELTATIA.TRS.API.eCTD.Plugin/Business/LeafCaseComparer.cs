/*
 * Orders leaf objects by Name through string.CompareTo, for use with non-generic IComparer
 * sorting. A null or empty name is treated as an empty string, so those leaves sort before any
 * non-empty name.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using System.Collections;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{

    /// <summary>
    /// leaf节点排序
    /// </summary>
    public class LeafCaseComparer : IComparer
    {
        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(object x, object y)
        {
            ILeafObject leafObj_X = x as ILeafObject;
            ILeafObject leafObj_Y = y as ILeafObject;
            string path_X = string.IsNullOrEmpty(leafObj_X.Name) ? string.Empty : leafObj_X.Name;
            string path_Y = string.IsNullOrEmpty(leafObj_Y.Name) ? string.Empty : leafObj_Y.Name;
            // CompareTo is culture-sensitive, so the order can differ from an ordinal comparison.
            return path_X.CompareTo(path_Y);
        }
    }
}
