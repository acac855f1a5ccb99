using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// SQL text for reading visible metadata names and values through velvovo_SubPubMapping. A mapping
    /// row counts on the publication side only when SubmissionKey is null, and on the submission or
    /// application side only when PublicationKey is null. Each "?" is a positional OleDb parameter,
    /// so values must be added in the order the placeholders appear. "select distinct" collapses
    /// duplicate result rows.
    /// </summary>
    public class SubPubMappingSqls
    {
        /// <summary>
        /// Sql to get all the Subscription Publication Mapping Metadata and Also Metadata Value details which is Active.
        /// Active meaning IsHidden is False and In SubPub Submission is NULL
        /// </summary>
        public const string AllActiveSubPubMetadataNameValueForAllPublicationSql = @"
select distinct
subpub.PublicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.SubmissionKey is null
and
  mValue.IsHidden = 0
";

        /// <summary>
        /// Sql to get all the Subscription Publication Mapping Metadata and Also Metadata Value details which is Active for the publication.
        /// Active meaning IsHidden is False and In SubPub Submission is NULL
        /// </summary>
        public const string AllActiveSubPubMetadataNameValueForPublicationSql = @"
select distinct
subpub.PublicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.SubmissionKey is null
and
  mValue.IsHidden = 0
 and subpub.PublicationKey = ? ";

        /// <summary>
        /// Sql to get all the Subscription Submission Mapping Metadata and Also Metadata Value details which is Active.
        /// Active meaning IsHidden is False and In SubPub publication is NULL
        /// </summary>
        public const string AllActiveSubPubMetadataNameValueForAllApplicationSql = @"
select distinct
app.ApplicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
join 
  ectd_submission subm
on
  subm.SubmissionKey = subpub.SubmissionKey
join 
  ectd_application app
on
  app.ApplicationKey = subm.applicationKey
where
  mValue.IsHidden = 0
and
  subpub.PublicationKey is null
";

        /// <summary>
        /// Sql to get all the Subscription Submission Mapping Metadata and Also Metadata Value details which is Active for the Application
        /// Active meaning IsHidden is False and In SubPub publication is NULL
        /// </summary>
        public const string AllActiveSubPubMetadataNameValueForApplicationSql = @"
select distinct
app.ApplicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
join 
  ectd_submission subm
on
  subm.SubmissionKey = subpub.SubmissionKey
join 
  ectd_application app
on
  app.ApplicationKey = subm.applicationKey
where
  mValue.IsHidden = 0
and
  subpub.PublicationKey is null
 and  app.ApplicationKey = ? ";

        /// <summary>
        /// Lists every visible value on the submission side, keyed by SubmissionKey. It does not
        /// join ectd_submission or ectd_application. So it keeps mapping rows that the application
        /// queries drop when no matching submission or application row exists.
        /// </summary>
        public const string AllActiveSubPubMetadataNameValueForAllSubmissionSql = @"
select distinct
subpub.SubmissionKey 
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join 
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.PublicationKey is null
and
  mValue.IsHidden = 0
";

        /// <summary>
        /// Sql to get all the Subscription Submission Mapping Metadata and Also Metadata Value details which is Active for the submission.
        /// Active meaning IsHidden is False and In SubPub publication is NULL
        /// </summary>
        public const string AllActiveSubPubMetadataNameValueForSubmissionSql = @"
select distinct
subpub.SubmissionKey 
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join 
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.PublicationKey is null
and
  mValue.IsHidden = 0
 and  subpub.SubmissionKey = ? ";

        /// <summary>
        /// Returns each distinct non-null visible value for one metadata name, the single "?",
        /// sorted ascending. It has no publication or submission filter, so values from both sides
        /// are merged. With inner joins, the extra conditions in the ON clause filter the same way
        /// a WHERE clause would.
        /// </summary>
        public const string AllActiveMetadataValueSql = @"
select distinct(mValue.Value)
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join 
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey and mname.name = ? and mValue.ishidden = 0 and mvalue.value is not null
order by mValue.Value
";

    }
}
