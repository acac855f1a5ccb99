using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Annotation
{
    /// <summary>
    /// A page of annotations; NextPage is -1 when there is no further page.
    /// </summary>
    public class AnnotationsResponceModel
    {
        public List<AnnotationReport> Data { get; set; }
        public int NextPage { get; set; }
    }
}
