/*
 * Holds SQL text as constants for reading eCTD submissions, their metadata and applications, and
 * their links to publications through velvovo_subpubmapping. Most queries take a submission key in
 * a {0} slot, and the two single-name metadata queries also take a metadata name in the quoted
 * '{1}' slot; these slots must be replaced in the text before the SQL can run. The last query
 * takes a positional ? parameter instead. The constants share no state and can be used in any
 * order.
 */
using System;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class EctdSubmissionSqls
    {
        public const string GetAllSubmissions = @"select * from ectd_submission";

        /// <summary>
        /// Keeps submissions with no top-level mapping row (parentkey null). The "is not null"
        /// filter matters: if the subquery returned a NULL key, NOT IN would match no rows at all.
        /// </summary>
        public const string SubmissionsNotInSubPubMapping = @"
select 
	subm.* 
from 
	ectd_submission subm
where
	subm.submissionkey 
not in 
	(
		select 
			subpub.submissionkey 
		from 
			velvovo_subpubmapping subpub 
		where 
			subpub.submissionkey is not null
		and
			subpub.parentkey is null
	)
";

        /// <summary>
        /// Finds mapped submissions whose top-level mapping rows have zero metadata values. The
        /// count is correlated per submission, and distinct folds together a submission that has
        /// several top-level rows.
        /// </summary>
        public const string SubmissionsWithNoMetadataValue = @"
select distinct
  subm.*
from 
  velvovo_subpubmapping subpub
join
  ectd_submission subm
on
  subm.submissionkey = subpub.submissionkey
where 
  0
  =
  (
    select 
      count(*) 
    from 
      velvovo_metadatavalue 
    where 
      subpubmappingkey 
    in 
      (select subpubmappingkey from velvovo_subpubmapping where submissionkey = subpub.submissionkey and parentkey is null)
  )
and
  parentkey is null
";

        /// <summary>
        /// Returns visible metadata of one name on live node groups, in key order. For example,
        /// {0}=12 and {1}=Title give the Title rows of submission 12.
        /// </summary>
        public const string GetEctdMetadata = @"
select
	md.MetadataKey
,	md.NodeGroupKey
,	md.MetadataName
,	md.MetadataValue
,	md.SortOrder
,	md.IsHidden
,	md.LastUpdate
,	tp.TemplateKey
,	tp.TemplateName
,	tp.Category
,	tp.Type
,	tp.Version
,	tp.ParentTemplateNodeId

from
	ectd_nodegroup ng
join
	ectd_metadata md
on
	md.nodegroupkey = ng.nodegroupkey
join
	ectd_template tp
on
	tp.templatekey = ng.templatekey
where
	ng.submissionkey = {0}
and
	md.metadataname = '{1}'
and
	md.ishidden = 0
and
	ng.isdeleted = 0
order by 
	md.metadatakey
";

        /// <summary>
        /// Unlike GetEctdMetadata, this keeps only deleted node groups and does not filter out
        /// hidden metadata.
        /// </summary>
        public const string GetDeletedEctdMetadata = @"
select
	md.MetadataKey
,	md.NodeGroupKey
,	md.MetadataName
,	md.MetadataValue
,	md.SortOrder
,	md.IsHidden
,	md.LastUpdate
,	tp.TemplateKey
,	tp.TemplateName
,	tp.Category
,	tp.Type
,	tp.Version
,	tp.ParentTemplateNodeId

from
	ectd_nodegroup ng
join
	ectd_metadata md
on
	md.nodegroupkey = ng.nodegroupkey
join
	ectd_template tp
on
	tp.templatekey = ng.templatekey
where
	ng.submissionkey = {0}
and
	md.metadataname = '{1}'
and
	ng.isdeleted = 1
order by 
	md.metadatakey
";

        /// <summary>
        /// select * over the join returns columns from both tables.
        /// </summary>
        public const string GetApplication = @"
select
	*
from 
	ectd_application app
join
	ectd_submission subm
on
	subm.applicationkey = app.applicationkey
where
	subm.SubmissionKey = {0}
";

        /// <summary>
        /// Ordering by nodegroupkey and then sortorder keeps each node group's rows together and in
        /// their set order.
        /// </summary>
        public const string GetAllEctdMetadata = @"
select
	md.MetadataKey
,	md.NodeGroupKey
,	md.MetadataName
,	md.MetadataValue
,	md.SortOrder
,	md.IsHidden
,	md.LastUpdate
,	tp.TemplateKey
,	tp.TemplateName
,	tp.Category
,	tp.Type
,	tp.Version
,	tp.ParentTemplateNodeId

from
	ectd_metadata md
join
	ectd_nodegroup ng
on
	ng.nodegroupkey = md.nodegroupkey
join
	ectd_template tp
on
	tp.templatekey = ng.templatekey
where
	md.IsHidden = 0
and
	ng.IsDeleted = 0
and
	ng.submissionkey = {0}
order by nodegroupkey, sortorder
";

        /// <summary>
        /// Hidden values and mapping rows at every level are included.
        /// </summary>
        public const string GetAllMetadataNameValues = @"
select
	mdn.MetadataNameKey
,	mdn.Name
,	mdn.ExplorerUse
,	mdn.SystemUse
,	mdv.MetadataValueKey
,	mdv.SubPubMappingKey
,	mdv.Value
,	mdv.HintProductKey
,	mdv.HintSourceKey
,	mdv.IsHidden
,	mdv.LastUpdated
from
	velvovo_metadatavalue mdv
join
	velvovo_subpubmapping spm
on
	spm.SubPubMappingKey = mdv.SubPubMappingKey
join
	velvovo_metadataname mdn
on
	mdv.MetadataNameKey = mdn.MetadataNameKey
where
	spm.submissionkey = {0}
";

        /// <summary>
        /// The inner join drops mappings that have no publication.
        /// </summary>
        public const string GetMappedPublications = @"
select
	*
from
	velvovo_subpubmapping subpub
join
	ipub_publication pub
on
	pub.PublicationKey = subpub.PublicationKey
where
	subpub.SubmissionKey = {0}
";

        /// <summary>
        /// Returns only the mappings that have no publication, the complement of
        /// GetMappedPublications.
        /// </summary>
        public const string GetSubPubMappings = @"
select
	*
from
	velvovo_subpubmapping subpub
where
	subpub.SubmissionKey = {0}
and
	subpub.publicationkey is null
";

        /// <summary>
        /// Returns a submission once if its newest metadata lastupdate is later than the ? value.
        /// Hidden metadata and deleted node groups count toward that newest value.
        /// </summary>
        public const string GetSubmissionsWithLaterMetadataUpdates = @"
select
  subm.*
from
  ectd_submission subm
join
  (
    select 
      nodegroup.submissionkey, max(metadata.lastupdate) lastupdate
    from 
      ectd_metadata metadata
    join
      ectd_nodegroup nodegroup
    on
      nodegroup.nodegroupkey = metadata.nodegroupkey
    group by 
      nodegroup.submissionkey
  ) submupdate
on 
  submupdate.submissionkey = subm.submissionkey
where
  submupdate.lastupdate > ?
";

	}
}
