/*
 * Holds SQL text for reading a document's annotations from LM_ANNOTATION, reached through
 * LM_ANNOTATIONRELATIONSHIP to LM_ANNOTATIONGROUP with left outer joins. Every constant keeps only
 * rows with DELETED = 0. The Specific variants keep rows whose group name equals a bound value,
 * and the General variants keep rows with a null group name. Some constants use ? markers, which
 * need positional parameters in order. Others use a {0} slot that must be filled with
 * string.Format before running. In both styles the document key comes first.
 */
using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class VcmAnnotSqls
    {
        /// <summary>
        /// Bind document key, owner and group name in that order. Because the group name is tested
        /// in WHERE, rows without a matching group are dropped. An annotation linked to several
        /// groups still yields a row for the named one.
        /// </summary>
        public const string GetSpecificAnnot = @"
select 
	A.*
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";

        /// <summary>
        /// The null test matches annotations with no relationship row, and also those whose
        /// relationship finds no group row. Bind document key, then owner.
        /// </summary>
        public const string GetGeneralAnnot = @"
select 
	A.*
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME is null  and A.DELETED = 0
";

        /// <summary>
        /// Returns only ANNOTATION_KEY, with the same filters and bind order as GetSpecificAnnot.
        /// </summary>
        public const string GetSpecificAnnotKey = @"
select 
	A.ANNOTATION_KEY
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";

        /// <summary>
        /// Key-only form of GetGeneralAnnot, with two ? markers: document key, then owner.
        /// </summary>
        public const string GetGeneralAnnotKey = @"
select 
	A.ANNOTATION_KEY
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
    A.DOCUMENT_KEY = ? and A.OWNER = ? and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
";
        /// <summary>
        /// Has no owner filter, so annotations by every owner in the named group come back. Bind
        /// document key, then group name.
        /// </summary>
        public const string GetSpecificUsers = @"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";

        /// <summary>
        /// Same rows and markers as GetSpecificUsers, plus ANNOTATION_DATA.
        /// </summary>
        public const string GetPublicSpecificUsers = @"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE, A.ANNOTATION_DATA
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";

        /// <summary>
        /// Uses a format slot rather than a marker: string.Format(GetGeneralUsers, 42) yields
        /// DOCUMENT_KEY = 42 and needs no bound parameters.
        /// </summary>
        public const string GetGeneralUsers = @"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
";

        /// <summary>
        /// Format-slot twin of GetGeneralUsers that also returns ANNOTATION_DATA.
        /// </summary>
        public const string GetPublicGeneralUsers = @"
select 
	A.ANNOTATION_KEY, A.DOCUMENT_KEY, A.AUTHOR, A.OWNER, A.ISMIGRATE, A.ANNOTATION_DATA
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
";
        /// <summary>
        /// Returns one row whose TOTAL_COUNT counts rows after the joins. Bind document key, then
        /// group name.
        /// </summary>
        public const string GetSpecificAnnotCount = @"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0
";

        /// <summary>
        /// Filled by string.Format, like GetGeneralUsers. A document with no ungrouped annotations
        /// gives TOTAL_COUNT 0.
        /// </summary>
        public const string GetGeneralAnnotCount = @"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0
";


        /// <summary>
        /// Adds ISMIGRATE = 1 to GetSpecificAnnotCount, so TOTAL_COUNT counts only live grouped
        /// annotations marked as migrated. Bind document key, then group name.
        /// </summary>
        public const string ExistMigratedSpecificAnnot = @"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = ? and G.ANNOTATIONGROUP_NAME = ? and A.DELETED = 0 and A.ISMIGRATE = 1
";

        /// <summary>
        /// Format-slot, ungrouped form of the migrated count, with the same ISMIGRATE = 1 filter.
        /// </summary>
        public const string ExistMigratedGeneralAnnot = @"
select 
	COUNT(*) TOTAL_COUNT
from 
	LM_ANNOTATION A 
    LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON A.ANNOTATION_KEY = R.ANNOTATION_KEY
    LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
where 
	DOCUMENT_KEY = {0} and G.ANNOTATIONGROUP_NAME is null and A.DELETED = 0 and A.ISMIGRATE = 1
";
    }
}
