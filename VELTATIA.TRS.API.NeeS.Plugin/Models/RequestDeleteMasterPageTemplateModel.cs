/*
 * Names a publication and the keys of the master page templates to delete from it.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class RequestDeleteMasterPageTemplateModel
    {
        public long PublicationId { get; set; }
        public long[] TemplateKeys { get; set; }
    }    
}
