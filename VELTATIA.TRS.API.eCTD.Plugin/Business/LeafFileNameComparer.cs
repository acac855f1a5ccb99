/*
 * Orders leaf objects by the file-name part of their HRef, taken from the product's
 * Path.GetFileName, so the directory part plays no role in the order.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Win.IO;

using System.Collections;
using System.IO;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{

    /// <summary>
    /// leaf节点排序
    /// </summary>
    public class LeafFileNameComparer : IComparer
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
            string path_X = Path.GetFileName(leafObj_X.HRef);
            string path_Y = Path.GetFileName(leafObj_Y.HRef);
            // CompareTo is culture-sensitive rather than ordinal, so case and accents are weighed
            // by the current culture.
            return path_X.CompareTo(path_Y);
        }
    }
}
