/*
 * Wraps one regulatory application record from the FirstDoc service by copying its fields in the
 * constructor. It adds a validity check and a display string. IsValid needs number, number code,
 * type, health authority and market to be non-blank, and the description is optional. ToString
 * puts placeholders in for blank fields and prefixes ErrorTag when the entry is invalid.
 */
using System;
using VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Fdrd.Metadata
{
    public class ApplicationEntry : FdkProductRegulatoryApplicationData
    {
        const string ErrorTag = "[ERR] ";

        public bool IsValid
        {
            get
            {
                return (!String.IsNullOrWhiteSpace(applicationNumber) &&
                        !String.IsNullOrWhiteSpace(applicationNumberCode) &&
                        !String.IsNullOrWhiteSpace(applicationType) &&
                        !String.IsNullOrWhiteSpace(healthAuthority) &&
                        !String.IsNullOrWhiteSpace(market));
            }
        }

        /// <summary>
        /// Copies field values from the source, so the new entry keeps no reference to it; a null
        /// argument throws.
        /// </summary>
        public ApplicationEntry(FdkProductRegulatoryApplicationData application)
        {
            market = application.market;
            healthAuthority = application.healthAuthority;
            applicationType = application.applicationType;
            applicationNumber = application.applicationNumber;
            applicationNumberCode = application.applicationNumberCode;
            applicationDescription = application.applicationDescription;
        }

        public override string ToString()
        {
            string _numbr = String.IsNullOrWhiteSpace(applicationNumber) ? "<missing AppNum>" : applicationNumber;
            string _type = String.IsNullOrWhiteSpace(applicationType) ? "<missing AppType>" : applicationType;
            string _auth = String.IsNullOrWhiteSpace(healthAuthority) ? "<missing HealthAuth>" : healthAuthority;
            string _mrkt = String.IsNullOrWhiteSpace(market) ? "<missing Market>" : market;
            string _code = String.IsNullOrWhiteSpace(applicationNumberCode) ? "<missing AppNumCode>" : applicationDescription;
            string _invl = IsValid ? String.Empty : ErrorTag;

            // Example: number "A1", type "T", authority "H", market "M", code set, description "D"
            // gives "A1 (T, H, M): D". With the market blank it gives "[ERR] A1 (T, H, <missing
            // Market>): D".
            return $"{_invl}{_numbr} ({_type}, {_auth}, {_mrkt}): {_code}";
        }
    }
}
