using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Model for volumize plugin published action
    /// </summary>
    public class PublicationVolumizeModel
    {
        /// <summary>
        /// User or client name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Selected Pub Id
        /// </summary>
        public long PublicationId { get; set; }

        /// <summary>
        /// Tree level used for volume breaks, carried as text and passed through unparsed.
        /// </summary>
        public string NodeLevel { get; set; }

        public bool NonDiscardUserCreatedVolumes { get; set; }

        public bool AutoCreateVolumeBreaks { get; set; }

        public bool RenameLockedVolumes { get; set; }   
    }
}
