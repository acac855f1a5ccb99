/*
 * Payload for saving annotations on a DmsVlmDoc. It carries the public FDF XML with its
 * VAnnoCustomInfo list, the private XML and list pair, and ownership and placement fields. It also
 * holds an AnoContentHis of keys, a type shared with the delete and update-delete requests.
 */
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnotationSaveRequestModel
    {
        [Required]
        public DmsVlmDoc DmsDoc {get; set;}
        [Required]
        public string GroupName { get; set; }
        [Required]
        public string Author {get; set;}
        [Required]
        public string Owner {get; set;}
        [Required]
        public string AppCategory {get; set;}
        [Required]
        public long LeafNodeKey { get; set; }
        /// <summary>
        /// Ismigrate and Deleted are typed long, not bool, unlike the IsFromSaved flags elsewhere.
        /// </summary>
        [Required]
        public long Ismigrate {get; set;}
        [Required]
        public long Deleted {get; set;}
        [Required]
        public AnoContentHis ContentHis {get; set;}
        /// <summary>
        /// MigrateMessage and PriFDFXml are the only properties here without Required, so
        /// validation lets them be null.
        /// </summary>
        public string MigrateMessage { get; set; }
        [Required]
        public string FDFXml {get; set;}
        public string PriFDFXml {get; set;}
        [Required]
        public IList<VAnnoCustomInfo> FDFAnnoInfos {get; set;}
        [Required]
        public IList<VAnnoCustomInfo> PriFDFAnnoInfos {get; set;}
    }
    /// <summary>
    /// Holds the annotation key, document key and app type, all Required; takeOwnerShipOwnerString
    /// is its one optional member.
    /// </summary>
    public class AnoContentHis
    {
        [Required]
        public long AnnotKey {get; set;}
        [Required]
        public long DocumentKey {get; set;}
        [Required]
        public int NAppType {get; set;}

        // Used to return string value for TakeOwnerShip Action
        public string takeOwnerShipOwnerString { get; set; }
    }
}
