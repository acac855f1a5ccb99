/*
 * Flat copy of a DMS rendition: identity keys, content type, primary flag, page count, location
 * and version details. The constructor copies each value one for one from an IDmsRendition; the
 * parameterless constructor leaves everything empty for binding.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class DmsRenditionModel
    {
        public long ID
        {
            get;
            set;
        }

        public string InitialID
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable like IsPrimaryRendition and PageCount, so a value the source leaves unset stays
        /// null instead of becoming zero or false.
        /// </summary>
        public long? DmsVersionKey
        {
            get;
            set;
        }

        public string ContentType
        {
            get;
            set;
        }

        public bool? IsPrimaryRendition
        {
            get;
            set;
        }

        public long? PageCount
        {
            get;
            set;
        }

        public string ReferencePath
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }

        /// <summary>
        /// Copied as reported by the source; it is not worked out from ContentType here.
        /// </summary>
        public bool IsPdf
        {
            get;
            set;
        }

        public string Volume
        {
            get;
            set;
        }

        public string Dms
        {
            get;
            set;
        }

        public string VersionLabel
        {
            get;
            set;
        }

        public string VersionID
        {
            get;
            set;
        }

        public DmsRenditionModel()
        {
        }

        /// <summary>
        /// There is no null check, so a null argument throws; the template and document models in
        /// this document test for null before calling.
        /// </summary>
        public DmsRenditionModel(IDmsRendition dmsRendition)
        {
            ID = dmsRendition.ID;
            InitialID = dmsRendition.InitialID;
            DmsVersionKey = dmsRendition.DmsVersionKey;
            ContentType = dmsRendition.ContentType;
            IsPrimaryRendition = dmsRendition.IsPrimaryRendition;
            PageCount = dmsRendition.PageCount;
            ReferencePath = dmsRendition.ReferencePath;
            Name = dmsRendition.Name;
            FullName = dmsRendition.FullName;
            IsPdf = dmsRendition.IsPdf;
            Volume = dmsRendition.Volume;
            Dms = dmsRendition.Dms;
            VersionLabel = dmsRendition.VersionLabel;
            VersionID = dmsRendition.VersionID;
        }
    }
}
