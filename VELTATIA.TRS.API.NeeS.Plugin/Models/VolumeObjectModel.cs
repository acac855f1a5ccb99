/*
 * Flattens an IVolume into a serializable model by copying its name, master page, PDF output
 * settings, counts and flags, plus a reduced copy of the start node. Lock and group state is kept
 * twice: as the two booleans and as a single Status that gives Locked precedence. The
 * parameterless constructor leaves every value at its default, so Status is None.
 */
using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class VolumeObjectModel : NamedObjectModel
    {
        private IVolume volume;

        public enum VolumeStatus
        {
            None,
            Locked,
            Grouped
        }
        public VolumeObjectModel() { }

        /// <summary>
        /// The volume must be non-null because its members are read directly; only StartNode and
        /// MasterPage are null-checked.
        /// </summary>
        public VolumeObjectModel(IVolume volume) : base(volume)
        {
            this.volume = volume;
            // Only ID, Name, NodeType and Level of the start node are copied. A null start node
            // leaves StartNode null.
            if (volume.StartNode != null)
            {
                this.StartNode = new PublicationNodeModel()
                {
                    ID = volume.StartNode.ID,
                    Name = volume.StartNode.Name,
                    NodeType = volume.StartNode.NodeType,
                    Level = volume.StartNode.Level
                };
            }
            if (volume.MasterPage != null)
            {
                MasterPage = new MasterPageModel(volume.MasterPage);
            }
            this.Name = volume.Name;
            this.MasterPageType = volume.MasterPageType;
            this.OutputPdfVersion = volume.OutputPDFVersion;
            this.OutputLocation = volume.OutputLocation;
            this.PageCount = volume.PageCount;
            this.TabsCount = volume.TabsCount;
            this.SlipsCount = volume.SlipsCount;
            this.IsUserCreated = volume.IsUserCreated;

            // Locked wins over Grouped: a volume that is both locked and grouped gets Status
            // Locked while IsGrouped stays true. A volume that is neither keeps Status None.
            if (volume.IsLocked)
            {
                this.Status = VolumeStatus.Locked;
            }
            else if (volume.IsGrouped)
            {
                this.Status = VolumeStatus.Grouped;
            }
            this.IsLocked = volume.IsLocked;
            this.IsGrouped = volume.IsGrouped;
        }

        [Required]
        public string Name { get; set; }

        public VolumeStatus Status { get; set; }

        public MasterPageModel MasterPage { get; set; }

        public MasterPageType MasterPageType { get; set; }

        public int PageCount { get; set; }

        public int TabsCount { get; set; }

        public int SlipsCount { get; set; }

        public bool IsUserCreated { get; set; }

        public string OutputPdfVersion { get; set; }

        public string OutputLocation { get; set; }

        public PublicationNodeModel StartNode { get; set; }

        public bool IsLocked { get; set; }

        public bool IsGrouped { get; set;}
    }
}
