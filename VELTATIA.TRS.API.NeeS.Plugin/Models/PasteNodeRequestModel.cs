/*
 * Plain holder for a paste: the copied node models, the target node id and two independent
 * publication ids, PubId and TargetPubId, which can hold different values.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PasteNodeRequestModel
    {
        public long TargetNodeId { get; set; }
        public IList<PublicationNodeModel> CopiedNodes { get; set; }
        public long PubId { get; set; }
        public long TargetPubId { get; set; }
    }   
}
