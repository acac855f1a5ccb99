/*
 * Works out a leaf's info type from its file tag. The constructor reads the submission package's
 * valid-values XML into a table of file tags and info types. When one tag maps to several info
 * types, InfoType picks one by matching the template types of the node groups around the leaf. The
 * dependencies are passed to the constructor and used there right away, because the table is built
 * before any property access.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using IServerMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IServerMefPackage;
using IClientMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class FileTag : IFileTag
    {
        [Dependency]
        public Func<Common.Configuration.Base.Configuration> GetConfiguration { get; set; }

        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        private readonly LeafObject _leaf = null;
        /// <summary>
        /// This is a multi-valued map: the same file tag can be added several times, and GetValues
        /// returns every info type in insertion order. The default NameValueCollection compares
        /// keys case-insensitively.
        /// </summary>
        private readonly NameValueCollection _fileTags = new NameValueCollection();

        public FileTag(LeafObject leaf, Lazy<ITrsApplication> trsApplication, Func<Common.Configuration.Base.Configuration> getConfiguration)
        {
            _leaf = leaf;
            TrsApplication = trsApplication;
            GetConfiguration = getConfiguration;
            if (_fileTags.Count == 0)
            {
                var mefPackage = TrsApplication.Value.FindElnerenMefPackage(leaf.Submission.ElnerenVersion) as IServerMefPackage;
                var clientMefPack = TrsApplication.Value.FindElnerenMefPackage(leaf.Submission.ElnerenVersion) as IClientMefPackage;
                // The package may name its own info-type attribute; an empty name falls back to
                // "info-type".
                var infoTypeAttributeName = clientMefPack.CommonElnerenFuncDtd.DefaultInfoTypeAttributeName;
                infoTypeAttributeName = string.IsNullOrEmpty(infoTypeAttributeName) ? "info-type" : infoTypeAttributeName;
                var schemaPath = mefPackage.SchemaPath;

                // Only the first schema entry returned for the package's schema path supplies the
                // valid-values document.
                var se = GetConfiguration().ReadXmlSchema(schemaPath)[0];
                var mVv = se.ValidValuesXml;
                var doc = new XmlDocument();
                try
                {
                    doc.Load(mVv);
                }
                catch
                {
                    // If the document cannot be loaded, the table stays empty. InfoType then
                    // returns null for every tag except the hard-coded one below.
                    return;
                }
                // Each child of the file-tag element adds one pair, mapping its value attribute to
                // its info-type attribute.
                var fileTagNode = doc.SelectSingleNode("//file-tag");
                foreach (XmlElement item in fileTagNode.ChildNodes)
                {
                    var file_tag = item.GetAttribute("value");
                    var info_type = item.GetAttribute(infoTypeAttributeName);
                    _fileTags.Add(file_tag, info_type);
                }

                // Tags from the optional invalid-file-tag list go into the same table, so they
                // still resolve to an info type.
                var invalidNode = doc.SelectSingleNode("//invalid-file-tag");
                if (invalidNode != null)
                {
                    foreach (XmlElement item in invalidNode.ChildNodes)
                    {
                        var file_tag = item.GetAttribute("value");
                        var info_type = item.GetAttribute(infoTypeAttributeName);
                        _fileTags.Add(file_tag, info_type);
                    }
                }
            }
        }

        /// <summary>
        /// The lookup runs in order and stops at the first hit: empty tag, then the special case,
        /// then an unambiguous mapping, then ancestor folders, then the leaf's own node group, then
        /// the regional group, and finally the first candidate.
        /// </summary>
        public string InfoType
        {
            get
            {
                var fileTag = _leaf.FileTag;

                if (fileTag == null || fileTag.Length == 0)
                    return null;
                // This tag is answered directly, before the table lookup.
                if (fileTag == "pre-clinical-study-report")
                    return "ich";

                var typeNames = _fileTags.GetValues(fileTag);
                if (typeNames == null || typeNames.Length == 0)
                    return null;
                // With a single candidate, the value is returned without walking any node groups.
                if (typeNames.Length == 1)
                    return typeNames[0];

                // For each folder from the leaf's parent up to the root, the whole chain of parent
                // groups is checked, so the nearest folder wins. For example, with candidates
                // "ich" and "eu", a folder group whose template type is "EU" yields "eu".
                for (var folder = _leaf.ParentFolder; folder != null; folder = folder.ParentFolder)
                {
                    for (var group = (NodeGroup)folder.NodeGroup; group != null; group = (NodeGroup)(group.ParentGroup))
                    {
                        var template = group.Template;
                        if (template != null)
                        {
                            foreach (var item in typeNames)
                            {
                                if (string.Compare(item, template.Type, true) == 0)
                                    return item;
                            }
                        }
                    }
                }

                // A key of 0 means the leaf has no node group of its own, so this step is skipped.
                var ngKey = _leaf.NodeGroupKey;
                if (ngKey != 0)
                {
                    for (var group = _leaf.ParentFolder.NodeGroup.GetNodeGroup(ngKey); group != null; group = (NodeGroup)group.ParentGroup)
                    {
                        var template = group.Template;
                        if (template != null)
                        {
                            foreach (var item in typeNames)
                            {
                                if (string.Compare(item, template.Type, true) == 0)
                                    return item;
                            }
                        }
                    }
                }

                // The last check before the fallback compares against the submission's regional
                // node group only.
                var xnode = _leaf.Submission.RegionalNodeGroup;
                if (xnode != null && xnode.Template != null)
                {
                    foreach (var item in typeNames)
                    {
                        if (string.Compare(item, xnode.Template.Type, true) == 0)
                            return item;
                    }
                }

                // If nothing matches, the first info type that was read for the tag is returned.
                return typeNames[0];
            }
        }

    }
}
