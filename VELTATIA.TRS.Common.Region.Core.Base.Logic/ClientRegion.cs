/*
 * Base class for a client region. Derived classes supply Name, FileNameWithoutExtension and
 * MetadataVariable, and the virtual path properties are built from them. FolderPath gives
 * "m1/{Name}", FileName adds ".xml", and FilePath joins the two with a forward slash. Region
 * selection is checked against the DTD infos of the application object returned by the injected
 * GetTrsApplication factory, which is called again on every check.
 */
using System;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public abstract class ClientRegion : IClientRegion
    {
        [Dependency]
        public Func<Common.Package.Interface.ITrsApplication> GetTrsApplication { get; set; }
        [Dependency]
        public Func<IOpen> Open { get; set; }
        public virtual string FileName
        {
            get { return string.Format("{0}.xml", FileNameWithoutExtension); }
        }

        public abstract string FileNameWithoutExtension { get; }

        public virtual string FilePath
        {
            // Example: Name "xx" and FileNameWithoutExtension "yy" give FolderPath "m1/xx",
            // FileName "yy.xml" and FilePath "m1/xx/yy.xml". The separator is always '/' on every
            // platform.
            get { return string.Format("{0}/{1}", FolderPath, FileName); }
        }

        public virtual string FolderPath
        {
            get
            {
                return string.Format("m1/{0}", Name);
            }
        }
        /// <summary>
        /// Gets the name of the client region.
        /// </summary>
        /// <value>The name of the client region.</value>
        public abstract string Name { get; }

        public abstract IMetadataVariable MetadataVariable { get; }

        public virtual string MetadataOptionFile { get; }

        /// <summary>
        /// The base version accepts every id, sets validFormat to an empty string and ignores
        /// seqNumber. Derived regions can override it to check the format.
        /// </summary>
        public virtual bool IsValidApplicationId(string napplication, out string validFormat, string seqNumber = null)
        {
            validFormat = string.Empty;
            return true;
        }

        public virtual string GetMessage()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true as soon as one DTD info has a version that VersionNumberHelper ranks above
        /// the given version. Only infos whose RegionName matches region are checked, ignoring case
        /// under the current culture. With no matching info, or no newer one, it returns false.
        /// </summary>
        public virtual bool EnableSelectRegion(string region, string version)
        {
            var comparer = new VersionNumberHelper();
            var dtdInfoList = GetTrsApplication().RegionDtdInfos.Where(r => r.RegionName.Equals(region, StringComparison.CurrentCultureIgnoreCase)).ToList();
            foreach (var dtdInfo in dtdInfoList)
            {
                if (comparer.Compare(version, dtdInfo.RegionDTDVersion) < 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
