/*
 * Turns a rename pattern for a leaf into a final title. A "VAR." placeholder in the pattern is
 * replaced by the leaf's file name without its extension, and a trailing ".EXT" is replaced by the
 * file's real extension. The result then goes through the shared title formatter with a
 * 64-character limit and the leaf's naming settings.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.IO;
using System.Text;
using VELTATIA.TRS.Common.Configuration.Logic;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represent the Auto Rename logic component.
    /// </summary>
    public class AutoRenameModule : Core.Base.Logic.AutoRenameModule
    {
        public override string ReplaceVariable(ILeafObject leafObject, string name)
        {
            string renameText = name;
            //Exception cases
            if (leafObject.ParentFolder == null || leafObject.ParentFolder.ParentFolder == null || leafObject.ParentFolder.ParentFolder.Title == null)
                return name;
            IFolderObject sectionFolder = null;
            // For a leaf in a subsection, the section is the subsection's parent folder; otherwise
            // the leaf's own folder is the section.
            if (leafObject.ParentFolder.FolderType == FolderType.SubSection)
            {
                sectionFolder = base.FrameworkCommonLogic.GetParentFolder(leafObject.ParentFolder);
            }
            else
            {
                sectionFolder = leafObject.ParentFolder;
            }
            string sectionTitle = sectionFolder.Title;
            string hRef = Path.GetFileName(leafObject.HRef);

            string hRefName = string.Empty;
            string extension = string.Empty;
            // Splits on the last dot, so "report.v2.pdf" gives name "report.v2" and extension
            // "pdf"; a file name with no dot keeps the whole name and an empty extension.
            int val = hRef.LastIndexOf(".");
            if (val >= 0)
            {
                hRefName = hRef.Substring(0, val);
                extension = hRef.Substring(val + 1);
            }
            else
            {
                hRefName = hRef;
            }
            //Get the extention of renameText

            string renameTextExt = string.Empty;
            // Extension of the pattern itself, taken after its last dot; empty when the pattern
            // has no dot.
            val = renameText.LastIndexOf(".");
            if (val >= 0)
            {
                renameTextExt = renameText.Substring(val + 1);
            }

            //Replace variables
            val = renameText.LastIndexOf("VAR.");
            // VAR. is replaced only when exactly the file's extension length follows it, e.g.
            // pattern "1.2-VAR.pdf" with file "study.pdf": val is 4 and length 11 equals 4+4+3,
            // giving "1.2-study.pdf".
            if (val >= 0 && renameText.Length == (val + 4 + extension.Length))
            {
                StringBuilder temp = new StringBuilder(renameText.Substring(0, val));
                // The text before VAR. is dropped when the file name already begins with it
                // (case-insensitive), so that prefix is not doubled.
                if (hRefName.ToLower().StartsWith(temp.ToString().ToLower()))
                {
                    temp.Clear();
                }

                renameText = temp + hRefName + (renameTextExt != string.Empty ? "." + renameTextExt : string.Empty);
            }
            // A pattern ending in .EXT keeps its dot and swaps the three letters for the file's
            // extension, e.g. "summary.EXT" with a .pdf file becomes "summary.pdf".
            if (renameText.EndsWith(".EXT"))
            {
                renameText = renameText.Substring(0, renameText.Length - 3) + extension;
            }
            // Formatting uses a 64-character limit together with the leaf's underscore setting,
            // eCTD configuration and ICH naming check flag.
            renameText = new DmsDocumentHelper().FormatTitle(renameText, 64, true, leafObject.IgnoreUnderscores, leafObject.EctdConfigs as ConfigCollection, leafObject.EnableIchNamingCheck);
            return renameText;
        }
    }
}
