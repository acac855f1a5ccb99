/*
 * Binder response shapes. BinderRes lists binder ids with major and minor version numbers.
 * FullBinderRes carries one Binder, whose sections nest through their own Nodes lists and each
 * carry a name, id and type in Properties.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.TortenexVault
{
    public class Binder
    {
        public List<BinderSection> Nodes { get; set; }


    }

    public class BinderRes : VaultBase
    {
        public List<BinderData> Data { get; set; }
        
    }

    public class BinderData
    {
        public int Id { get; set; }
        public int minor_version_number__v { get; set; }
        public int major_version_number__v { get; set; }
    }

    public class BinderSection
    {
        public Properties Properties { get; set; }

        /// <summary>
        /// Recursive: each section's Nodes holds further sections, and these types set no limit on
        /// depth.
        /// </summary>
        public List<BinderSection> Nodes { get; set; }
    }

    public class FullBinderRes : VaultBase
    {
        public Binder Binder { get; set; }
    }

    public class Properties
    {
        public string name__v { get; set; }
        public string id { get; set; }
        public string type__v { get; set; }
    }
}
