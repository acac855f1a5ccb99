/*
 * Holds the editable attributes shared by publication-tree nodes, with data-annotation limits on
 * name length and presence. The node constructor copies name, numbering, short title, output
 * mapping, table omission and scaling straight from the node. MasterPage and BookmarkOptions are
 * not set here; the derived node models set them.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public abstract class AbstractNodeAttributeModel : NamedObjectModel
    {
        [Required]
        [MaxLength(500)]
        public string Name { get; set; }

        public string NodeNumber { get; set; }


        [MaxLength(256)]
        public string ShortName { get; set; }


        [MaxLength(2048)]
        public string OutputMapping { get; set; }



        public OutputType OutputType { get; set; }


        public MasterPageModel MasterPage { get; set; }


        public bool OmitFromTable { get; set; }


        public BookmarkOptions BookmarkOptions { get; set; }

        public ScalingType ScalingType { get; set; }

        public AbstractNodeAttributeModel()
        {
        }

        public AbstractNodeAttributeModel(IPubNode node) : base(node)
        {
            Name = node.Name;
            NodeNumber = node.NodeNumber;
            ShortName = node.ShortTitle;
            OutputMapping = node.OutputMapping;
            OmitFromTable = node.OmitFromTable;
            ScalingType = node.IsScaleDown;
            // The output type is read through node.Publication.PubOptions, so it reflects the
            // publication setting rather than anything stored on the node.
            OutputType = node.Publication.PubOptions.OutputType;
        }
    }
}
