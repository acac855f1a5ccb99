/*
 * Builds the xlink href of a leaf in an ELNEREN tree. PrepareHref picks a base folder and a file
 * name by the leaf's LeafType. Report links keep the given name. ELNEREN leaves build a study
 * folder and an XML name from the injected CreateElneren lookup. Documents and resources use a
 * formatted title under the parent folder's path. Where the parent's node group carries
 * IsSubFolder metadata, its LeafPath metadata replaces the folder's own path.
 */
using System;
using System.IO;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using Unity;
using ILeafObject = VELTATIA.TRS.Common.Core.Interface.ILeafObject;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class LeafObject : Core.Logic.LeafObject
    {
        #region Variables

        #endregion Variables

        #region Properties

        /// <summary>
        /// Factory used only for Elneren and ElnerenXmlFile leaves to look up the study tagging file of
        /// this leaf.
        /// </summary>
        [Dependency]
        public Func<IElneren> CreateElneren { get; set; }

        #endregion Properties

        #region Constructor

        public LeafObject()
        {
        }

        public LeafObject(LeafType type) : base(type)
        {
        }

        #endregion Constructor

        #region Methods

        public override void PrepareHref(string fileName, bool isByPassNamingConvention = false)
        {
            var dmsDocHelper = new DmsDocumentHelper();

            // Cleared first so that a leaf type matching no branch ends with an empty href rather
            // than a stale one.
            xlinkHref = string.Empty;

            if (LeafType == LeafType.ReportLink)
            {
                xlinkHref = fileName;
            }
            else if (LeafType == LeafType.Elneren || LeafType == LeafType.ElnerenXmlFile)
            {
                // Each call takes a new IElneren from the factory and asks it for this leaf's
                // entry. Its StudyID names both the folder and the XML file.
                var serverElneren = CreateElneren();
                var elneren = serverElneren.GetElneren(this);
                var fileHrefName = elneren.StudyID;
                if (!isByPassNamingConvention)
                {
                    // Caps the study ID at 64 characters, passing false as the third argument
                    // where document and resource names pass true.
                    fileHrefName = dmsDocHelper.FormatTitle(elneren.StudyID, 64, false);
                }
                var parentFolderNodeGroupMetaData = ParentFolder.NodeGroup.Properties as MetaDataCollection;
                // Only the presence of IsSubFolder is checked, not its value. The LeafPath
                // metadata, read through IEscaped, then becomes the base folder.
                if (parentFolderNodeGroupMetaData != null &&
                    parentFolderNodeGroupMetaData.GetMetaData("IsSubFolder") != null)
                {
                    xlinkHref = Path.Combine(((IEscaped)parentFolderNodeGroupMetaData.GetMetaData("LeafPath")).Value,
                        fileHrefName);
                }
                else
                {
                    xlinkHref = Path.Combine(ParentFolder.LeafPath, fileHrefName);
                }
                // Result has the form parent/studyId/elneren-studyId.xml, e.g. m5/S01/elneren-S01.xml.
                xlinkHref = Path.Combine(xlinkHref, "elneren-" + fileHrefName + ".xml");
            }
            else if (LeafType == LeafType.Resource)
            {
                var parentFolderPath = ParentFolder.LeafPath;
                // With no rendition the method returns here. This skips GetNewHref and
                // ReplaceInvalidCharacters and leaves the href empty.
                if (DmsRendition == null) return;
                fileName = DmsRendition == null
                    ? string.Empty
                    : dmsDocHelper.FormatTitle(fileName, 64, true);
                xlinkHref = Path.Combine(parentFolderPath, fileName);
            }
            else if (LeafType == LeafType.GraphicReportInline)
            {
                // Builds no path here and delegates to UpdateHrefOfReferenceLeafs.
                this.UpdateHrefOfReferenceLeafs();
            }
            else
            {
                // Leaves under a resource group are placed beside the group rather than inside it.
                // The base is the grandparent folder's LeafPath unless IsSubFolder metadata
                // supplies one.
                if (ParentFolder.FolderType == FolderType.ResourceGroup)
                {
                    var parentFolderNodeGroupMetaData = ParentFolder.NodeGroup.Properties as MetaDataCollection;
                    string parentFolderPath;
                    if (parentFolderNodeGroupMetaData != null &&
                        parentFolderNodeGroupMetaData.GetMetaData("IsSubFolder") != null)
                    {
                        parentFolderPath =
                            ((IEscaped)parentFolderNodeGroupMetaData.GetMetaData("LeafPath")).Value;
                    }
                    else
                    {
                        parentFolderPath = ParentFolder.ParentFolder.LeafPath;
                    }
                    // No early return guards a missing rendition here, so the file name becomes
                    // empty and Path.Combine yields just the folder path. No config collection is
                    // passed, unlike in the document branch.
                    fileName = DmsRendition == null
                        ? string.Empty
                        : dmsDocHelper.FormatTitle(
                            fileName,
                            64, true,
                            IgnoreUnderscores, null, EnableIchNamingCheck);
                    xlinkHref = Path.Combine(parentFolderPath, fileName);
                }
                else
                {
                    // LeafType is tested as bit flags, so any type whose value includes all the
                    // Document bits takes this branch. Other types keep the empty href.
                    if (((int)LeafType & (int)LeafType.Document) == (int)LeafType.Document)
                    {
                        if (DmsRendition == null) return;
                        // EctdConfigs is handed to the formatter when it is a ConfigCollection;
                        // otherwise null is passed.
                        fileName = DmsRendition == null
                            ? string.Empty
                            : dmsDocHelper.FormatTitle(
                                fileName,
                                64, true,
                                IgnoreUnderscores, EctdConfigs as ConfigCollection, EnableIchNamingCheck);
                        var parentFolderNodeGroupMetaData = ParentFolder.NodeGroup.Properties as MetaDataCollection;
                        if (parentFolderNodeGroupMetaData != null &&
                            parentFolderNodeGroupMetaData.GetMetaData("IsSubFolder") != null)
                        {
                            xlinkHref =
                                Path.Combine(
                                    ((IEscaped)parentFolderNodeGroupMetaData.GetMetaData("LeafPath")).Value,
                                    fileName);
                        }
                        else
                        {
                            xlinkHref = Path.Combine(ParentFolder.LeafPath, fileName);
                        }
                    }
                }
            }
            // The ICH naming check in GetNewHref runs only when it is enabled on the leaf and the
            // caller has not bypassed it.
            var enableIchNamingCheck = !isByPassNamingConvention && EnableIchNamingCheck;
            xlinkHref = GetNewHref(xlinkHref, enableIchNamingCheck);
            // Runs after GetNewHref, so whatever name that call returns also goes through
            // character replacement.
            xlinkHref = ReplaceInvalidCharacters(xlinkHref);
        }

        #endregion Methods
    }
}
