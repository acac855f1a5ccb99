/*
 * Holds one row of per-feature license counts taken from a dictionary keyed by feature name. Each
 * property is read by its own key through GetValue, so a feature missing from the dictionary shows
 * as 0 instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class LicenseInformationItemModel
    {
        public int Ectdxpress { get; set; }
        public int Publisher { get; set; }
        public int Viewer { get; set; }
        public int VLM { get; set; }
        public int Validation { get; set; }
        public int JobAgents { get; set; }
        public int eCTD4 { get; set; }
        public int SSO { get; set; }
        public int ISM { get; set; }

        /// <summary>
        /// Some properties read keys that differ from their names: JobAgents comes from "JobQueue",
        /// eCTD4 from "RPS" and Publisher from "VELVOVOPublisher". Key matching follows the passed
        /// dictionary's comparer.
        /// </summary>
        public LicenseInformationItemModel(string title, IDictionary<string, int> lincenseInfor)
        {
            Ectdxpress = GetValue(lincenseInfor, "eCTDXPress");
            Publisher = GetValue(lincenseInfor, "VELVOVOPublisher");
            Viewer = GetValue(lincenseInfor, "Viewer");
            VLM = GetValue(lincenseInfor, "VLM");
            Validation = GetValue(lincenseInfor, "Validation");
            JobAgents = GetValue(lincenseInfor, "JobQueue");
            eCTD4 = GetValue(lincenseInfor, "RPS");
            SSO = GetValue(lincenseInfor, "SSO");
            ISM = GetValue(lincenseInfor, "ISM");
        }

        /// <summary>
        /// Any exception from the lookup, such as a missing key, is caught and returned as 0, so an
        /// absent feature cannot be told apart from an explicit count of 0.
        /// </summary>
        public int GetValue(IDictionary<string, int> maximumLincenseInfor ,string type)
        {
            try
            {
                return maximumLincenseInfor[type];
            }
            catch
            {
                return 0;
            }
        }
    }
}
