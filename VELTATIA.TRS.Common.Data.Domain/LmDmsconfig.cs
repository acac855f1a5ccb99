using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    /// <summary>
    /// DMS configuration value; the key is marked across config key, application name and user id
    /// together.
    /// </summary>
    public class LmDmsconfig
    {
        public long Dmsconfigkey { get; set; } // dmsconfigkey (Primary key)
        public string Applicationname { get; set; } // applicationname (Primary key) (length: 128)
        public long Dmsrenditionkey { get; set; } // dmsrenditionkey
        public string Userid { get; set; } // userid (Primary key) (length: 256)
        public string Valuename { get; set; } // valuename (length: 128)
        /// <summary>
        /// Stringvalue has no length noted, unlike Valuename, which is limited to 128.
        /// </summary>
        public string Stringvalue { get; set; } // stringvalue
        public DateTime Actiondate { get; set; } // actiondate
    }
}
