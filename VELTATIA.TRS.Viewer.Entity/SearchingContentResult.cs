/*
 * Carries a paged text search over a dossier: the request with its filters and paging position,
 * the matching results, and cached page markers passed back and forth so a later request can
 * continue. SearchingContentResult defines equality over its location fields, so two hits at the
 * same place compare equal.
 */
using System;
using System.Collections.Generic;



namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class SearchingContentResult
    {
        public string ModuleName { get; set; }
        public string SequenceNumber { get; set; }
        public string SectionName { get; set; }
        public string LeafTitle { get; set; }
        public string LinkHref { get; set; }
        public string TemplateNodeIdPath { get; set; }
        public string TemplateNodeTitlePath { get; set; }
        public string LeafId { get; set; }

        public int NextPage { get; set; }

        /// <summary>
        /// Compares six fields with ordinal string equality: LeafTitle, LinkHref, ModuleName,
        /// SectionName, TemplateNodeIdPath and LeafId. SequenceNumber, TemplateNodeTitlePath,
        /// NextPage and FullPath are ignored, so the same leaf found under two sequences compares
        /// equal. A null argument or an object of another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = obj as SearchingContentResult;
            if (result != null)
                return string.Equals(result.LeafTitle, LeafTitle)
                    && string.Equals(result.LinkHref, LinkHref)
                    && string.Equals(result.ModuleName, ModuleName)
                    && string.Equals(result.SectionName, SectionName)
                    && string.Equals(result.TemplateNodeIdPath, TemplateNodeIdPath)
                    && string.Equals(result.LeafId, LeafId);
            return false;
        }

        public string FullPath { get; set; }
    }

    public class SearchingContentRequest
    {
        public long DossierKey { get; set; }

        public string Sequences { get; set; }

        public string ViewMode { get; set; }

        public string SearchText { get; set; }
        public int PageData { get; set; }

        public string LangCode { get; set; }
        public Direction Direction { get; set; }

        /// <summary>
        /// Starts at -1, the same starting value CachedSearchingContentResultPage uses.
        /// </summary>
        public int NextLeaf { get; set; } = -1;

        /// <summary>
        /// Left null unless the caller sends back the pages returned by an earlier search.
        /// </summary>
        public List<CachedSearchingContentResultPage> CachedResults { get; set; }

        /// <summary>
        /// Starts false, so a request does not ask for a refresh unless the caller sets it.
        /// </summary>
        public bool Refresh { get; set; } = false;

        public List<VELTATIA.TRS.Viewer.Entity.Report.FilterObject> SearchingContentFilters { get; set; }
        public string Modules { get; set; }
        public string WorkflowStatus { get; set; }
        public string SequencesFilter { get; set; }
        public string DossierType { get; set; }

        public bool CommentFilter { get; set; }
        public bool AnnotationFilter { get; set; }
    }

    /// <summary>
    /// One batch of hits, returned together with the paging markers and cached pages the caller
    /// sends in its next request.
    /// </summary>
    public class SearchingContentResults
    {
        public List<SearchingContentResult> results { get; set; }

        public int NextPage { get; set; }

        public int NextLeaf { get; set; }

        public string SubmissionNumber { get; set; }

        public List<CachedSearchingContentResultPage> CachedResults { get; set; }

        /// <summary>
        /// The marker for the page just returned, in the same shape as the entries in
        /// CachedResults.
        /// </summary>
        public CachedSearchingContentResultPage CurrentPageData { get; set; }
    }

    /// <summary>
    /// A bookmark for one page of results: the page's data value and the NextPage and NextLeaf
    /// positions to continue from. NextLeaf starts at -1, as it does on the request.
    /// </summary>
    public class CachedSearchingContentResultPage
    {
        public int Data { get; set; }

        public int NextPage { get; set; }

        public int NextLeaf { get; set; } = -1;
    }
}
