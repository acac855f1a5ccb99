using log4net;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionDocumentPropertiesLogic
    {        
        public void SaveListTableVolumeProperties(ref IPublication publication, PubOptionDocumentPropertiesModel documentProperties)
        {   
            if (documentProperties.VolDMSProperties != null) 
            {
                publication.PubOptions.VolDMSProperties = documentProperties.VolDMSProperties;
            }

            if (documentProperties.VolPDFProperties != null) 
            {
                publication.PubOptions.VolPDFProperties = documentProperties.VolPDFProperties;
            }
        }
    }
}
