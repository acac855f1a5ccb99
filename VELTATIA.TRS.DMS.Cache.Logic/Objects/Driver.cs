/*
 * Holds volumes and flattens them. Traverse writes the driver name into one shared sweep record,
 * then each volume and version overwrites its own field. Each rendition appends a clone, so every
 * list entry captures the full path at the moment it is cloned.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.Objects
{
    using VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections;
    using System.Collections;
    using System.Xml.Serialization;

    public class Driver : DmsObject
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        public VolumeCollection Volumes { get; } = new VolumeCollection();

        public Driver()
        {
        }

        public Driver(string name)
        {
            Name = name;
        }

        public void Traverse(ArrayList list, SweepFileInfo sweepFileInfo)
        {
            sweepFileInfo.DriverName = Name;
            for (var i = 0; i < Volumes.Count; i++)
            {
                Volumes[i].Traverse(list, sweepFileInfo);
            }
        }

    }
}
