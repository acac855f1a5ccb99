/*
 * Reply returning a list of FolderNameInfo entries; the list constructor chains to the default
 * one, so Success starts true.
 */
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public class VolumeGetFolderNamesResponse : ResponseBase
    {
        public IList<FolderNameInfo> Result { get; set; }

        public VolumeGetFolderNamesResponse() { }

        public VolumeGetFolderNamesResponse(IList<FolderNameInfo> res)
            : this()
        {
            Result = res;
        }
    }
}
