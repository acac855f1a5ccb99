using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PubFromEctdWorkerLogic :IPubFromEctdWorker
    {


        #region "Class Implementation : IPubFromEctdWorker"

        /// <summary>
        /// A section number leading the title ("3.2.P.4 Control of Excipients", "2.3. Quality
        /// Overall Summary") is the node number and leaves the title ("Control of Excipients"); a
        /// module title ("Module 2 Common Technical Document Summaries") keeps its text and numbers
        /// the node by its module. Any other title has no number.
        /// </summary>
        public virtual string ParseNodeNumber(ref string title, int order, int depth, string parentNodeNumber, string type, FolderType fType)
        {
            if (string.IsNullOrWhiteSpace(title))
                return string.Empty;

            Match module = ModulePattern.Match(title);
            if (module.Success)
                return module.Groups[1].Value;

            Match section = SectionPattern.Match(title);
            if (!section.Success)
                return string.Empty;

            title = title.Substring(section.Length).Trim();
            return section.Groups[1].Value;
        }

        private static readonly Regex ModulePattern = new Regex(@"^\s*Module\s+(\d+)\b", RegexOptions.IgnoreCase);

        // One or more dot-separated parts starting with a digit, e.g. 3.2.P.4.1 or 2.3, an optional
        // closing dot, then white space.
        private static readonly Regex SectionPattern = new Regex(@"^\s*(\d+(?:\.[0-9A-Za-z]+)*)\.?\s+");

        public virtual string CorrectPackageLeafletTemplateNodeId(string elementName, string folderTemplateNodeId)
        {
           // Returns the element name unchanged, whatever folder template node id is passed.
           return elementName;
        }
        #endregion        
    }
}
