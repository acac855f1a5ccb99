/*
 * Holds a version's renditions, with Name serialized as the id attribute. Traverse sets the shared
 * sweep record's ObjectID to that name, then each rendition in list order sets its content type
 * and access time and appends a clone, giving one list entry per rendition.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.Objects
{
    using System.Collections;
    using System.Xml.Serialization;
    using VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections;

    public class Version : DmsObject
    {
        [XmlAttribute("id")]
        public string Name { get; set; }
        public RenditionCollection Renditions { get; } = new RenditionCollection();

        public Version()
        {
        }

        public Version(string name)
        {
            Name = name;
        }

        public void Traverse(ArrayList list, SweepFileInfo sweepFileInfo)
        {
            sweepFileInfo.ObjectID = Name;
            for (var i = 0; i < Renditions.Count; i++)
            {
                Renditions[i].Traverse(list, sweepFileInfo);
            }
        }

    }
}
