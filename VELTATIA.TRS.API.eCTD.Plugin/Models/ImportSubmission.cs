/*
 * Describes one sequence chosen for import: its name, DMS folder, ELNEREN and ICH versions, index
 * XML and regional DTD values. JobQueue.SelectedSequences holds a list of these.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ImportSubmission
    {
        public string Name { get; set; }
        public DmsFolder Folder { get; set; }
        public string ElnerenVersion { get; set; }
        public string IchVersion { get; set; }
        public string IndexFileXml { get; set; }
        public List<string> RegionDTDs { get; set; }
        public string RegionDTD { get; set; }
    }
}
