/*
 * Request naming a source volume, lists of source paths and object ids, a destination folder and a
 * flag for deleting the source objects.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class CopyMultipleRequestModel
    {
        public string SourceVolume { get; set; }
        public List<string> SourcePathList { get; set; }
        public List<string> ObjectIdList { get; set; }
        public DmsFolderModel DestinationFolder { get; set; }
        public bool DeleteSourceObject { get; set; }
    }
}
