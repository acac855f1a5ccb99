/*
 * Builds localized text maps for caching reports and logs from an IStringLocalizer. The two header
 * methods reflect over a model's public properties, skip the listed fields, and key each remaining
 * property name to the text of a lowercase resource key. GetResource copies every non-empty
 * localized string into a dictionary. The GetKeyResource methods map an enum value to a resource
 * key and read its text from such a dictionary.
 */
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.JobView.Entity;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Helper
{
    public static class ResourcesHelper
    {
        public static Dictionary<string, string> GetHeaderCachingReport(IStringLocalizer stringLocalizer)
        {
            Dictionary<string, string> resource = new();

            // RepositoryKey, IsArchivedRepository and Id are left out of the report header. A
            // property named Status, for example, would be keyed as
            // "cachingjob.report.header.status".
            foreach (var prop in typeof(CachingJobReportCSVModel).GetProperties().Where(x => x.Name != "RepositoryKey" && x.Name != "IsArchivedRepository" && x.Name != "Id").ToArray())
            {
                // The ?. keeps a null LocalizedString from throwing; the header text is then null.
                resource.Add(prop.Name, stringLocalizer[$"cachingjob.report.header.{prop.Name.ToLower()}"]?.Value);
            }

            return resource;
        }

        public static Dictionary<string, string> GetHeaderCachingLogReport(IStringLocalizer stringLocalizer)
        {
            Dictionary<string, string> resource = new();

            // The Id, Action, ObjectType, AddtionalInfo, ErrorMessage and the four Param fields
            // are excluded from the log header.
            foreach (var prop in typeof(CachingLog).GetProperties().Where(x => x.Name != "Id" && x.Name != "Action"
                                                                              && x.Name != "ObjectType" && x.Name != "AddtionalInfo"
                                                                              && x.Name != "ErrorMessage" && x.Name != "Param0"
                                                                              && x.Name != "Param1" && x.Name != "Param2"
                                                                              && x.Name != "Param3").ToArray())
            {
                resource.Add(prop.Name, stringLocalizer[$"cachinglog.report.header.{prop.Name.ToLower()}"]?.Value);
            }
            // Description has no reflected column here and is appended last, after the reflected
            // columns. If CachingLog had a Description property that passed the filter, this Add
            // would throw ArgumentException.
            resource.Add("Description", stringLocalizer["cachinglog.report.header.description"]?.Value);

            return resource;
        }


        public static Dictionary<string, string> GetResource(IStringLocalizer stringLocalizer)
        {
            var resource = new Dictionary<string, string>();

            var localizedStrings = stringLocalizer.GetAllStrings();
            foreach (var localizedString in localizedStrings)
            {
                string key = localizedString.Name;
                var value = localizedString.Value;
                // Strings with null or empty values are skipped, so their keys are absent from the
                // result, and a later lookup by those keys in the GetKeyResource methods throws
                // KeyNotFoundException.
                if (!string.IsNullOrEmpty(value))
                {
                    // Add throws if the localizer returns the same name twice.
                    resource.Add(key, value);
                }
            }

            return resource;
        }

        /// <summary>
        /// Maps each caching job type to its resource key and returns the localized text from
        /// resource, e.g. JobType.eCTDCachingS3 reads "caching.log.type.discoveryS3".
        /// </summary>
        public static string GetKeyResourceJobType(JobType jobType, Dictionary<string, string> resource)
        {
            string strJobType = string.Empty;
            switch (jobType)
            {
                case JobType.eCTDCaching:
                    {
                        strJobType = "caching.log.type.discovery";
                        break;
                    }
                case JobType.eCTDCachingDCTM:
                    {
                        strJobType = "caching.log.type.discoveryDctm";
                        break;
                    }
                case JobType.eCTDCachingFD:
                    {
                        strJobType = "caching.log.type.discoveryFD";
                        break;
                    }
                case JobType.eCTDCachingFS:
                    {
                        strJobType = "caching.log.type.discoveryFS";
                        break;
                    }
                case JobType.eCTDCachingSP:
                    {
                        strJobType = "caching.log.type.discoverySP";
                        break;
                    }
                case JobType.eCTDCachingTortenex:
                    {
                        strJobType = "caching.log.type.discoveryTortenex";
                        break;
                    }
                case JobType.eCTDCachingXP:
                    {
                        strJobType = "caching.log.type.discoveryXP";
                        break;
                    }
                case JobType.LoadECTD:
                    {
                        strJobType = "caching.log.type.ectdCaching";
                        break;
                    }
                case JobType.LoadVTMF:
                    {
                        strJobType = "caching.log.type.TMFCaching";
                        break;
                    }
                case JobType.eCTDCachingS3:
                    {
                        strJobType = "caching.log.type.discoveryS3";
                        break;
                    }
                case JobType.eCTDCachingDFS:
                    {
                        // eCTDCachingDFS uses the discoveryCara key, not a DFS-named one.
                        strJobType = "caching.log.type.discoveryCara";
                        break;
                    }

                // Any job type not listed above reads the "JobType.Validation" key.
                default:
                    strJobType = "JobType.Validation";
                    break;
            }
            // The indexer throws KeyNotFoundException when resource lacks the chosen key, rather
            // than returning empty text.
            return resource[strJobType];
        }

        /// <summary>
        /// Processing and Completed have their own keys; every other status is reported with the
        /// failed text.
        /// </summary>
        public static string GetKeyResourceJobStatus(JobStatus jobStatus, Dictionary<string, string> resource)
        {
            string strJobStatus = string.Empty;
            switch (jobStatus)
            {
                case JobStatus.Processing:
                    {
                        strJobStatus = "caching.log.status.processing";
                        break;
                    }

                case JobStatus.Completed:
                    {
                        strJobStatus = "caching.log.status.completed";
                        break;
                    }
                default:
                    strJobStatus = "caching.log.status.failed";
                    break;
            }
            // As with the job type lookup, a missing key throws.
            return resource[strJobStatus];
        }

        /// <summary>
        /// Maps an application type to a dossier type key: Link11 to eCTD, Link13 to NonECTD,
        /// Link14 to eCTD4, UniversalFile to EAEU, VTMF to TMF, and Unknow to its own key. Anything
        /// else maps to "type.dossier.None".
        /// </summary>
        public static string GetKeyResourceDossierType(ApplicationType applicationType, Dictionary<string, string> resource)
        {
            string strDossierType = string.Empty;
            switch (applicationType)
            {
                case ApplicationType.Link11:
                    {
                        strDossierType = "type.dossier.eCTD";
                        break;
                    }

                case ApplicationType.Link13:
                    {
                        strDossierType = "type.dossier.NonECTD";
                        break;
                    }
                case ApplicationType.VTMF:
                    {
                        strDossierType = "type.dossier.TMF";
                        break;
                    }
                case ApplicationType.Unknow:
                    {
                        strDossierType = "type.dossier.Unknow";
                        break;
                    }
                case ApplicationType.Link14:
                    {
                        strDossierType = "type.dossier.eCTD4";
                        break;
                    }
                case ApplicationType.UniversalFile:
                    {
                        strDossierType = "type.dossier.EAEU";
                        break;
                    }

                default:
                    strDossierType = "type.dossier.None";
                    break;
            }
            // resource must hold the chosen key, e.g. "type.dossier.None" for an unlisted type, or
            // the indexer throws.
            return resource[strDossierType];
        }
    }
}
