/*
 * Search request options. They cover which module flags M1 to M5 or MAll to search, case
 * sensitivity, whether to search every application, whether to match LeafTitle and HRef, and the
 * keyword.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class MySearch : Core.Models.ModelBase
    {
        //m-1, m-2,m-3,m-4,m-5,m-all
        public bool MAll { get; set; }
        public bool M1 { get; set; } = false;
        public bool M2 { get; set; } = false;
        public bool M3 { get; set; } = false;
        public bool M4 { get; set; } = false;
        public bool M5 { get; set; } = false;
        public bool CaseSensitive { get; set; } = false;
        public bool SearchAllApplications { get; set; } = false;
        public bool LeafTitle { get; set; } = false;
        /// <summary>
        /// Has no initializer, unlike the flags above, but a bool still defaults to false.
        /// </summary>
        public bool HRef { get; set; }
        public string KeyWord { get; set; }
    }
}
