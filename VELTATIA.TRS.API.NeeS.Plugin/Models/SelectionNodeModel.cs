/*
 * Identifies a selected node by its numeric ID alone.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class SelectionNodeModel
    {
        public long ID { get; set; }
    }
}
