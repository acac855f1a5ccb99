/*
 * SQL text constants for publication queries; those containing {0} are templates where that
 * placeholder stands for a publication key.
 */
using System;

namespace VELTATIA.TRS.WCF.DB.Base
{    
	public class PubPublicationSqls
	{
		#region Explorer
		/// <summary>
		/// Climbs ipub_explorer three levels from the publication's type node: type, then its
		/// parent product, then the product's parent, which is returned. A deleted node at any
		/// level yields no row.
		/// </summary>
		public const string SelectProductGroup = @"
select 
	cat.PubExplorerKey
,	cat.Name
,	cat.Type
,	cat.ParentObjectKey
from
	ipub_publication pub
join
	ipub_explorer pubType
on
	pubType.PubExplorerKey = pub.PublicationTypeKey	and pubType.isdeleted = 0
join
	ipub_explorer prod
on
	prod.PubExplorerKey = pubType.ParentObjectKey and prod.isdeleted = 0
join
	ipub_explorer cat
on
	cat.PubExplorerKey = prod.ParentObjectKey and cat.isdeleted = 0
where
	pub.PublicationKey = {0}
";

		/// <summary>
		/// Same climb as SelectProductGroup, but it stops at the product node.
		/// </summary>
		public const string SelectProduct = @"
select 
	prod.PubExplorerKey
,	prod.Name
,	prod.Type
,	prod.ParentObjectKey
from
	ipub_publication pub
join
	ipub_explorer pubType
on
	pubType.PubExplorerKey = pub.PublicationTypeKey	and pubType.isdeleted = 0
join
	ipub_explorer prod
on
	prod.PubExplorerKey = pubType.ParentObjectKey  and prod.isdeleted = 0
where
	pub.PublicationKey = {0}
";

		#endregion //Explorer

		#region Administration JOIN QUERIES
		/// <summary>
		/// Typed publications that no submission-free mapping refers to. The "is not null" filter
		/// matters: one null in a NOT IN list would make the predicate unknown for every row and
		/// return nothing.
		/// </summary>
		public const string PublicationsNotInSubPubMapping = @"
select 
	pub.* 
from 
	ipub_publication pub
where
	pub.PublicationKey
not in 
	(
		select 
			subpub.PublicationKey 
		from 
			velvovo_subpubmapping subpub 
		where 
			subpub.PublicationKey is not null
		and 
			subpub.SubmissionKey is null
	)
and
	pub.PublicationTypeKey is not null
";

		/// <summary>
		/// Distinct publications that have a submission-free mapping but no velvovo_metadatavalue
		/// rows on any of their top-level mappings (parentkey null).
		/// </summary>
		public const string PublicationsWithNoMetadataValue = @"
select distinct
  pub.*
from 
  velvovo_subpubmapping subpub
join
  ipub_publication pub
on
  pub.publicationkey = subpub.publicationkey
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
      (select subpubmappingkey from velvovo_subpubmapping where publicationkey = subpub.publicationkey and parentkey is null)
  )
and
  subpub.submissionkey is null
";
		#endregion

		/// <summary>
		/// The inner join drops mappings that have no matching submission.
		/// </summary>
		public const string GetMappedSubmissions = @"
select
	*
from
	velvovo_subpubmapping subpub
join
	ectd_submission subm
on
	subm.SubmissionKey = subpub.SubmissionKey
where
	subpub.PublicationKey = {0}
";

		public const string GetSubPubMappings = @"
select
	*
from
	velvovo_subpubmapping subpub
where
	subpub.PublicationKey = {0}
and
	subpub.submissionkey is null
";
	}
}
