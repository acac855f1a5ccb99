using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionAutomationLogic : BaseNeeSLogic
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PubOptionAutomationLogic()
        {
        }

        public async Task<PubOptionAutomationModel> GetAutomationData(IPublication publication)
        {
            PubOptionAutomationModel data = await InitialiazeAutomationData(publication);

            return await Task.FromResult(data);
        }

        private async Task<PubOptionAutomationModel> InitialiazeAutomationData(IPublication publication)
        {
            bool autoCreatePdfRendition = publication.PubOptions.AutoCreatePdfRendition;
            bool createPdfRenditionWhenFileIsAdded = publication.PubOptions.CreatePdfRenditionWhenFileIsAdded;
            bool autoCreateTOC = publication.PubOptions.AutoCreateTOC;
                        
            return await Task.FromResult(new PubOptionAutomationModel(autoCreatePdfRendition, createPdfRenditionWhenFileIsAdded, autoCreateTOC));
        }

        public void SaveAutomationData(ref IPublication publication, PubOptionAutomationModel automationModel)
        {
            try
            {
                publication.PubOptions.AutoCreatePdfRendition = automationModel.AutoCreatePdfRendition;
                publication.PubOptions.CreatePdfRenditionWhenFileIsAdded = automationModel.CreatePdfRenditionWhenFileIsAdded;
                publication.PubOptions.AutoCreateTOC = automationModel.AutoCreateTOC;
            }
            catch (Exception ex)
            {
                _log.Error("SaveAutomationData throw error: ", ex);                                         
                throw;
            }
        }
    }
}
