/*
 * Declares eCTD import logic that reads a submission's region and version from a DMS index file,
 * returning both through out strings.
 */
using System;
using System.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IImportEctdLogic
    {
        void GetRegionAndVersion(DmsFile dmsIndexFile, out string region, out string version);

        void ParseRegionAndVersionByIndex(DmsFile dmsIndexFile, out string region, out string version);
    }
}
