/*
 * Serves the LinkFactory contract by handing each link or bookmark query or deletion to a new
 * VlmLink or VlmBookmark, created through the injected factory properties on every call, and
 * returns their results unchanged.
 */
using VELTATIA.TRS.Common.Core.Interface;

using System;

using System.Collections.Generic;


using Unity;



namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    public class VlmLinkFactory : LinkFactory
    {

        /// <summary>
        /// Both factories must be injected by Unity before any override runs; because each call
        /// gets a fresh handle, no state carries over between calls.
        /// </summary>
        [Dependency]
        public Func<VlmLink> CreateVcmLinkHandle { get; set; }

        [Dependency]
        public Func<VlmBookmark> CreateVcmBookmarkHandle { get; set; }

        [InjectionConstructor]
        public VlmLinkFactory() { }

        /// <summary>
        /// This function is to get hyper link information
        /// </summary>
        /// <param name="rendition"></param>
        /// <param name="nodeContainer"></param>
        /// <param name="includeGeneric"></param>
        /// <returns></returns>

        public override IEnumerable<IHyperLink> GetHyperLinks(IDmsRendition rendition, INodeContainer nodeContainer, bool includeGeneric)
        {

            return CreateVcmLinkHandle().GetHyperLinks(rendition, nodeContainer, includeGeneric);
        }

        public override IBookmark[] GetBookmarks(IDmsRendition rendition, INodeContainer nodeContainer, bool includeGeneric)
        {
            return CreateVcmBookmarkHandle().GetBookmarks(rendition, nodeContainer, includeGeneric);
        }

        public override int DeleteHyperLinks(INode node)
        {

            return CreateVcmLinkHandle().DeleteHyperLinks(node);
        }

        public override int DeleteBookmarks(INode node)

        {

            return CreateVcmBookmarkHandle().DeleteBookmarks(node);
        }

        /// <summary>
        /// deleteGeneric is passed straight through, and the returned count is whatever VlmBookmark
        /// reports.
        /// </summary>
        public override int DeleteBookmarks(INode node, bool deleteGeneric)
        {

            return CreateVcmBookmarkHandle().DeleteBookmarks(node, deleteGeneric);
        }
    }
}
