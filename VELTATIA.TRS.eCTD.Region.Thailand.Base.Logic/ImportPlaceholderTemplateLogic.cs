/*
 * Customises how placeholder templates are imported for this region. File names are returned
 * unchanged. For eCTD submission folders, the title is read from the node's title attribute,
 * falling back to the file name without extension. Known tokens in that title are then replaced.
 * Sequence number, sequence description and sequence-type description get real values from the
 * submission. The annex, labelling, description, country and product-information tokens become
 * angle-bracket labels. Folders in other modules keep the title passed in.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using System.Xml;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using Unity;
using Unity;
using Unity.Resolution;
using System.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class ImportPlaceholderTemplateLogic : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ImportPlaceholderTemplateLogic
    {
        [Dependency]
        public Func<ICommon> CreateCommonService { get; set; }
        [Dependency]
        public Func<AutoRenameTitle> AutoRenameTitleLogic { get; set; }

        /// <summary>
        /// Returns the incoming file name as is; the node, folder and login service are not used.
        /// </summary>
        public override string ImportFileNamePlaceholder(string fileName, XmlNode x, IFolderObject currentfolder, ILoginService loginService)
        {
            return fileName;
        }

        public override string ImportTitlePlaceholder(string fileName, string title, XmlNode x, IFolderObject currentfolder,
            ILoginService loginService)
        {
            if (currentfolder.Module == VELTATIA.TRS.Common.Data.Interface.Enums.Modules.EctdSubmission)
            {
                title = CreateCommonService().GetAttributeValue(x, "title");
                // Only an exactly empty attribute triggers the fallback. For "report.pdf" the
                // title becomes "report".
                title = (title == string.Empty) ? Path.GetFileNameWithoutExtension(fileName) : title;

                if (title.IndexOf(AutoRenameTitleLogic().SequenceNumber) >= 0)
                {
                    // Padded to four digits, so sequence 7 becomes "0007".
                    string sequenceNum = currentfolder.Submission.SequenceNumber.ToString("0000");
                    title = title.Replace(AutoRenameTitleLogic().SequenceNumber, sequenceNum);
                }
                if (title.IndexOf(AutoRenameTitleLogic().SequenceDescription) >= 0)
                {
                    string sequenceDesc = AutoRenameTitleLogic().GetSequenceDescription(currentfolder.Submission);
                    title = title.Replace(AutoRenameTitleLogic().SequenceDescription, sequenceDesc);
                }
                if (title.IndexOf(AutoRenameTitleLogic().SequenceTypeDescription) >= 0)
                {
                    string sequenceTypeDesc = AutoRenameTitleLogic().GetSequenceTypeDescription(currentfolder.Submission);
                    title = title.Replace(AutoRenameTitleLogic().SequenceTypeDescription, sequenceTypeDesc);
                }

                // For the label-only tokens, every "$" is stripped from the token and the rest is
                // wrapped in angle brackets. If the token were "$Country$", the title would show
                // "<Country>".
                if (title.IndexOf(AutoRenameTitleLogic().DescriptionOfAnnex) >= 0)
                {
                    var value = AutoRenameTitleLogic().DescriptionOfAnnex.Replace("$", string.Empty);
                    string descOfAnnex = "<" + value + ">";
                    title = title.Replace(AutoRenameTitleLogic().DescriptionOfAnnex, descOfAnnex);
                }

                if (title.IndexOf(AutoRenameTitleLogic().DescriptionOfLabelling) >= 0)
                {
                    var value = AutoRenameTitleLogic().DescriptionOfLabelling.Replace("$", string.Empty);
                    string descriptionOfLabelling = "<" + value + ">";
                    title = title.Replace(AutoRenameTitleLogic().DescriptionOfLabelling, descriptionOfLabelling);
                }

                // Replacements run in this order. If the description token's text occurs inside
                // the annex or labelling tokens, those longer tokens have already been replaced by
                // this point.
                if (title.IndexOf(AutoRenameTitleLogic().Description) >= 0)
                {
                    var value = AutoRenameTitleLogic().Description.Replace("$", string.Empty);
                    string description = "<" + value + ">";
                    title = title.Replace(AutoRenameTitleLogic().Description, description);
                }

                if (title.IndexOf(AutoRenameTitleLogic().Country) >= 0)
                {
                    var value = AutoRenameTitleLogic().Country.Replace("$", string.Empty);
                    string country = "<" + value + ">";
                    title = title.Replace(AutoRenameTitleLogic().Country, country);
                }

                if (title.IndexOf(AutoRenameTitleLogic().ProductInformationType) >= 0)
                {
                    var value = AutoRenameTitleLogic().ProductInformationType.Replace("$", string.Empty);
                    string productInfoType = "<" + value + ">";
                    title = title.Replace(AutoRenameTitleLogic().ProductInformationType, productInfoType);
                }
            }

            return title;
        }
    }
}
