/*
 * Response shape matching the annotation fields of AnnotationSaveRequestModel: public and private
 * FDF XML, each with its VAnnoCustomInfo list.
 */
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System.Collections.Generic;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnotationsResponseModel
    {
        public string FDFXml {get; set;}
        public string PriFDFXml {get; set;}
        public IList<VAnnoCustomInfo> FDFAnnoInfos {get; set;}
        public IList<VAnnoCustomInfo> PriFDFAnnoInfos {get; set;}
    }
}
