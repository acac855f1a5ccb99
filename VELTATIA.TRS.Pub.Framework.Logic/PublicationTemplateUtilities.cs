/*
 * Copies publication settings from a template publication onto another publication. GetTemplate
 * turns an untyped object into an IPublication, and SetPubFromTemplate then assigns each listed
 * setting from the template to the target by plain property assignment.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Framework.Logic
{
    public class PublicationTemplateUtilities
    {
        public PublicationTemplateUtilities() { }

        public IPublication GetTemplate(object obj) 
        {
            // A null argument and a non-IPublication argument both yield null, since the as cast
            // returns null when it fails.
            if (obj != null)
            {
                return obj as IPublication;
            }
            return null;
        }

        /// <summary>
        /// Both arguments must be non-null. Settings that are not listed here keep their current
        /// values on the target.
        /// </summary>
        public void SetPubFromTemplate(IPublication publication, IPublication template)
        {
            publication.CoverPage = template.CoverPage;
            publication.CustomVars = template.CustomVars;
            publication.PrinterOptions = template.PrinterOptions;
            publication.MasterPage = template.MasterPage;
            publication.OutPutLocation = template.OutPutLocation;
            publication.PaperSize = template.PaperSize;
            publication.PubOptions = template.PubOptions;
            publication.PrinterOptions = template.PrinterOptions;
            publication.ScaleDownForMasterPage = template.ScaleDownForMasterPage;
            publication.Tab = template.Tab;
            publication.TableLocation = template.TableLocation;
            publication.Tables = template.Tables;
            publication.XrefFont = template.XrefFont;
            publication.XrefFormatString = template.XrefFormatString;
            publication.XrefMargin = template.XrefMargin;
            publication.XrefPattern = template.XrefPattern;
            publication.VolumeSize = template.VolumeSize;
            publication.DefaultNodeCoverPage = template.DefaultNodeCoverPage;
        }
    }
}
