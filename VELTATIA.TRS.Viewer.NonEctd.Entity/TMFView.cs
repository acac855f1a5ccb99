/*
 * Holds a saved TMF view with its key, name, creator and folder-path filters. The filters are kept
 * as an array but serialized as one pipe-separated string through ViewFilter. Two checks compare a
 * path against those filters in opposite directions.
 */
using VELTATIA.TRS.Viewer.Entity;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.NonEctd.Entity
{
    [DataContract]
    public class TMFView : TMF
    {
        private string[] filters;

        private const string TMFViewFormat = "DossierKey_{0},TMFViewKey_{1}";

        #region Column Properties
        [DataMember]
        public long TMFViewKey { get; set; }

        [DataMember]
        public string ViewFilter
        {
            // Joins the filters with '|' and no trailing separator, so ["A\X","B"] gives "A\X|B";
            // with no filters it returns an empty string.
            get
            {
                System.Text.StringBuilder ret = new System.Text.StringBuilder();
                if (filters == null)
                {
                    return ret.ToString();
                }
                for (int i = 0; i < filters.Length; i++)
                {
                    ret.Append(filters[i]);
                    if (i != filters.Length - 1)
                    {
                        ret.Append('|');
                    }
                }
                return ret.ToString();
            }

            set
            {
                filters = value.Split('|');
            }
        }

        [DataMember]
        public string TmfName { get; set; }

        [DataMember]
        public long CreatorKey { get; set; }
        #endregion

        /// <summary>
        /// With DossierKey 5 and TMFViewKey 7 this gives "DossierKey_5,TMFViewKey_7".
        /// </summary>
        public override string DossierLink => string.Format(TMFViewFormat, DossierKey, TMFViewKey);

        public override ObjectType Type => ObjectType.TMFView;

        /// <summary>
        /// To check whether the folder has the appropriate folders or If the folderPath is an ancestor of the filter path.
        /// </summary>
        public bool HasFolder(string folderPath)
        {
            bool hasFolder = false;
            // Only paths ending in a backslash count as folders; any other path returns false
            // without reading the filters.
            if (folderPath.EndsWith(@"\"))
            {
                foreach (string filter in filters)
                {
                    // Matches when the folder is a prefix of a filter, e.g. "Zone\" against
                    // "Zone\Section".
                    if (filter.StartsWith(folderPath))
                    {
                        hasFolder = true;
                        break;
                    }
                }
            }

            return hasFolder;
        }

        /// <summary>
        /// To check whether the folder is having the appropriate folders or if the TmfRefModel is selected in the tmf view.
        /// </summary>
        public bool HasFolderTmfRefModel(string folderPath)
        {
            bool hasFolder = false;

            foreach (string filter in filters)
            {
                // Reverse of HasFolder: the path must start with a filter, so "Zone\Section\Doc"
                // matches "Zone\Section", with no trailing backslash required.
                if (folderPath.StartsWith(filter))
                {
                    hasFolder = true;
                    break;
                }
            }

            return hasFolder;
        }
    }
}
