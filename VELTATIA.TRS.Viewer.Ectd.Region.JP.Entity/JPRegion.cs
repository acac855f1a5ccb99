/*
 * Serializable data-contract record of regional metadata. It adds a submission number and five
 * string lists to GeneralRegion and reports its region name as "JP".
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace VELTATIA.TRS.Viewer.Ectd.Region.JP.Entity
{
    [DataContract]
    public class JpRegion : GeneralRegion
    {
        [DataMember]
        public string SubmissionNumber { get; set; }

        [DataMember]
        public List<string> BrandNameList { get; set; }
        [DataMember]
        public List<string> GenericNameList { get; set; }
        [DataMember]
        public List<string> ApplicantList { get; set; }
        [DataMember]
        public List<string> SubmissionDateList { get; set; }
        [DataMember]
        public List<string> SubmissionTypeList { get; set; }

        /// <summary>
        /// Creating every list here lets callers append values without null checks.
        /// DataContractSerializer does not run this constructor, so lists absent from the data stay
        /// null.
        /// </summary>
        public JpRegion()
        {
            BrandNameList = new List<string>();
            GenericNameList = new List<string>();
            ApplicantList = new List<string>();
            SubmissionDateList = new List<string>();
            SubmissionTypeList = new List<string>();
        }

        /// <summary>
        /// The name is fixed and has no DataMember attribute, so it is never serialized.
        /// </summary>
        public override string RegionName { get { return "JP"; } }
    }
}
