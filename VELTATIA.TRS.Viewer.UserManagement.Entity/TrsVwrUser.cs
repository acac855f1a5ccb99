using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    [Serializable]
    public class TrsVwrUser : IUserGroup
    {
        public long ID { get; set; }

        /// <summary>The login name (for a domain user, without the domain).</summary>
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsSystem { get; set; }

        public int Status { get; set; }

        /// <summary>False when the status has the inactive bit (256).</summary>
        public bool IsActivated => (Status & 256) == 0;

        public int UserGroupType { get; set; }

        public string FirstName { get; set; }

        public string MiddleInitial { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Domain { get; set; }

        public UserType UserType { get; set; }

        public List<string> Passwords { get; set; }

        /// <summary>The user's own DMS accounts; without them the DMS credential comes from the user's mappings.</summary>
        public List<VELTATIA.TRS.WCF.DMS.Domain.DmsMapping> DmsMappings { get; set; }

        /// <summary>"First M. Last" from the parts that are set; the login name when none is.</summary>
        public string FullName
        {
            get
            {
                var parts = new[] { FirstName, MiddleInitial, LastName }.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()).ToList();
                return parts.Count == 0 ? Name : string.Join(" ", parts);
            }
        }

        public string UserName => Name;
    }
}
