using System;
using System.ComponentModel;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>Sample get dossiers in repository request.
    /// </summary>
    public class DossierRequestModel
    {
        /// <summary>
        /// Dossier Key
        /// </summary>
        [DefaultValue("")]
        public long DossierKey { get; set; }

        /// <summary>
        /// Dossier Name
        /// </summary>
        public string DossierName { get; set; }

        /// <summary>
        /// SequenceNumber
        /// </summary>
        [DefaultValue("")]
        public string SequenceNumber { get; set; }

        /// <summary>
        /// Tree View Type
        /// </summary>
        public string TreeView { get; set; }

        /// <summary>
        /// Lang Code
        /// </summary>
        [DefaultValue("")]
        public String LangCode { get; set; }

        /// <summary>
        /// Sequence is already opened.
        /// </summary>
        [DefaultValue(false)]
        public bool IsOpened { get; set; }

        /// <summary>
        /// Tree View type
        /// </summary>
        [DefaultValue("")]
        public string isChangeAppearance { get; set; }

        /// <summary>
        /// Is the tree view title. If false it is content title.
        /// </summary>
        [DefaultValue(false)]
        public bool isTitle { get; set; }

        /// <summary>
        /// IsRefresh
        /// </summary>
        public bool IsRefresh { get; set; }

        /// <summary>
        /// Is TOC
        /// </summary>
        public bool IsTOC { get; set; }

        /// <summary>
        /// Dossier Type
        /// </summary>
        public string DossierType { get; set; }
    }
}
