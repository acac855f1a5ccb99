/*
 * Holds versions by name. Traverse sets the sweep record's VolumeName, then walks each version in
 * list order. The record is shared and cloned only at renditions, so each version overwrites
 * ObjectID before its renditions copy the record.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.Objects
{
    using VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections;
    using System.Collections;
    using System.Xml.Serialization;

    public class Volume : DmsObject
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        public VersionCollection Versions { get; } = new VersionCollection();

        public Volume()
        {
        }

        public Volume(string name)
        {
            Name = name;
        }

        public void Traverse(ArrayList list, SweepFileInfo sweepFileInfo)
        {
            sweepFileInfo.VolumeName = Name;
            for (var i = 0; i < Versions.Count; i++)
            {
                Versions[i].Traverse(list, sweepFileInfo);
            }
        }

    }
}
