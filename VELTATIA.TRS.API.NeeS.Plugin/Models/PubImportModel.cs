/*
 * Extends PublicationModel with import settings: node number and title sources, the file folder,
 * the import file and type, and switches for Ixp3 properties and PDF titles. Neither constructor
 * sets these import fields, so they keep their defaults of null, 0 or false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubImportModel : PublicationModel
    {     
        public string CreationTimeNodeNumber { get; set; }
        public string CreationTimeNodeTitle { get; set; }
        public string DocumentNodeNumber { get; set; }
        public string DocumentNodeTitle { get; set; }
        public string FileFolder { get; set; }
        public int ImportFile { get; set; }
        public string ImportType { get; set; }
        public bool InheritFromParentForDocumentwithoutNodeNum { get; set; }
        public bool OverrideIxp3Name { get; set; }
        public bool UseIxp3Properties { get; set; }
        public bool UsePDFTitleIfAvailable { get; set; }

        /// <summary>
        /// Only the inherited publication data is filled, through PublicationModel's constructor
        /// with no volume list.
        /// </summary>
        public PubImportModel(IPublication publication) : base(publication)
        { 
        }

        public PubImportModel() : base()
        {
        }

    }
}
