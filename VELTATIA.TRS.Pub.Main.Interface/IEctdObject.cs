/*
 * Contract that returns an ITrsApplication, holds a region name as a string, and sets the region
 * from a region sub-directory file argument.
 */
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using System.Linq;
using System;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IEctdObject
    {
        ITrsApplication GetTrsApplication();

        string RegionNameFromXMLFile { get; set; }

        void SetRegion(string regSubDirFile);
    }
}
