using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A node of an access tree (regions, applications and submissions, or categories, products,
    /// types and publications): the object's key and name, the privilege the user or group holds
    /// on it, what is granted, its child nodes, and for an application the statuses of its
    /// submissions.
    /// </summary>
    public class NodeModel
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public ItemPrivilege Privilege { get; set; }
        public GrantedObjectModel GrantedObject { get; set; }
        public IList<NodeModel> Nodes { get; set; } = new List<NodeModel>();
        public IList<long> SubmissionStatus { get; set; } = new List<long>();

        public NodeModel()
        {
        }

        public NodeModel(INamedObject namedObject)
        {
            ID = namedObject.ID;
            Name = namedObject.Name;
        }
    }
}
