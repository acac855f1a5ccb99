/*
 * Contract for a study file described by file name, tag, region, site and study IDs, with lookups
 * from a name or a DMS file, enumeration under a study path for a given format and region,
 * file-name parsing, and CRF and SP name checks.
 */
using System.Collections.Generic;
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IStudyFile
    {
        /// <summary>
        /// Settable factory delegate that takes a string, a study file format and a string and
        /// returns a study file.
        /// </summary>
        Func<string, StudyFileFormat, string, IStudyFile> CreateStudyFile { get; set; }
        DmsFile DmsFile { get; set; }
        String FileName { get; set; }
        String FileTag { get; set; }
        String FullFileName { get; set; }
        String RegionName { get; set; }
        String SiteID { get; set; }
        String ElnerenSeperator { get; set; }
        String StudyID { get; set; }
        IStudyFile GetStudyFile(string fileName, string region);
        IStudyFile GetStudyFile(DmsFile dmsfile, string region);
        IEnumerable<IStudyFile> GetStudyFiles(String strStudyPath, StudyFileFormat studyFileFormat, String region);
        bool IsCRFFile(string fileName);
        bool IsSPFile(string fileName);
        void ParseStudyFile(string strFileName);
        String[] SplitString(String str, string seperator);
    }
}
