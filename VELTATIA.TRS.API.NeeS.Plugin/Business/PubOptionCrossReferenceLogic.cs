using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionCrossReferenceLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PubOptionCrossReferenceLogic()
        {
        }

        public async Task<PubOptionCrossReferenceModel> GetCrossReferenceData(IPublication publication)
        {
            PubOptionCrossReferenceModel data = await InitializeCrossReferenceData(publication);

            return await Task.FromResult(data);
        }

        public async Task<PubOptionCrossReferenceModel> InitializeCrossReferenceData(IPublication publication)
        {
            string xrefFont = publication.XrefFont != null ? publication.XrefFont.Trim() == "," ? "" : publication.XrefFont : publication.XrefFont;
            bool processCross = HasCrossReferences(publication.XrefFormatString, publication.XrefPattern, publication.XrefMargin, xrefFont);
            bool isInline = publication.XrefPattern != null && publication.XrefPattern != string.Empty;
            bool hasFloatMargin = publication.XrefPattern == string.Empty;

            return await Task.FromResult(new PubOptionCrossReferenceModel(processCross, publication.XrefFormatString, publication.XrefPattern, publication.XrefMargin, xrefFont, isInline, hasFloatMargin, publication.PubOptions.XRefNoStampIfInSameVol, publication.PubOptions.XRefAddSuperScript));
        }

        public bool HasCrossReferences(string formatString, string xrefPattern, string xrefMargin, string xrefFont)
        {
            return !string.IsNullOrEmpty(formatString) || !string.IsNullOrEmpty(xrefPattern) || !string.IsNullOrEmpty(xrefMargin) || !string.IsNullOrEmpty(xrefFont);
        }

        public void SaveCrossReference(ref IPublication publication, PubOptionCrossReferenceModel crossReferenceModel)
        {
            try
            {
                if (crossReferenceModel.IsProcessCross)
                {
                    publication.XrefFormatString = crossReferenceModel.XrefFormatString;
                    if (crossReferenceModel.IsInline)
                    {
                        publication.XrefPattern = crossReferenceModel.XrefPattern;
                    }
                    else
                    {
                        publication.XrefPattern = string.Empty;
                        publication.XrefMargin = crossReferenceModel.XrefMargin;
                        publication.XrefFont = crossReferenceModel.XrefFont;
                        publication.PubOptions.XRefAddSuperScript = crossReferenceModel.XRefAddSuperScript;
                        publication.PubOptions.XRefNoStampIfInSameVol = crossReferenceModel.XRefNoStampIfInSameVol;
                    }
                }
                else
                {
                    publication.XrefFormatString = string.Empty;
                    publication.XrefPattern = string.Empty;
                    publication.XrefMargin = string.Empty;
                    publication.XrefFont = string.Empty;
                    publication.PubOptions.XRefNoStampIfInSameVol = false;
                    publication.PubOptions.XRefAddSuperScript = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("SaveCrossReference throw error: ", ex);
                throw;
            }
        }
    }
}
