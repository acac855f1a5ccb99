/*
 * Typed list of IHyperLink over CollectionBase that can build link sets for a publication node.
 * The VLMPubNodeLinkFactory overloads ask the injected VlmLinkFactory for links on the node's PDF
 * rendition, then filter them into a new collection owned by that node. GetHyperlinksOnPageNumber
 * narrows an existing set to one page. The factory delegate is filled in by Unity property
 * injection, so it must be set before the factory methods run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects
{
    public class LM_HyperLinkCollection : CollectionBase
    {
        /// <summary>
        /// Set only through the private constructor; instances made with the public constructor
        /// have no owner.
        /// </summary>
        public IPubNode OwnerNode { get; } = null;
        [Dependency]
        public Func<VlmLinkFactory> GetLinkFactory { get; set; }

        public LM_HyperLinkCollection()
        {

        }
        private LM_HyperLinkCollection(IPubNode node)
        {
            OwnerNode = node;
        }

        public IHyperLink this[int index]
        {
            get
            {
                return (IHyperLink)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(IHyperLink value)
        {
            return (List.Add(value));
        }

        public int IndexOf(IHyperLink value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, IHyperLink value)
        {
            List.Insert(index, value);
        }

        public void Remove(IHyperLink value)
        {
            List.Remove(value);
        }

        public bool Contains(IHyperLink value)
        {
            return (List.Contains(value));
        }

        /// <summary>
        /// returns the HyperLinks that belong to a PubNode on a given page
        /// </summary>
        public CollectionBase GetHyperlinksOnPageNumber(int pageIndex)
        {
            // The result keeps this collection's owner node, so a page subset still knows which
            // node it belongs to.
            LM_HyperLinkCollection links = new LM_HyperLinkCollection(this.OwnerNode);

            foreach (IHyperLink link in this)
            {
                // Exact match only, so a link whose PageNumber differs from pageIndex by one is
                // left out.
                if (link.PageNumber == pageIndex)
                {
                    links.Add(link);
                }
            }
            return links;
        }

        public CollectionBase VLMPubNodeLinkFactory(IPubNode node)
        {
            // Takes both include flags from the publication's options: standalone links map to
            // includeGeneric and publisher links to includeSpecific.
            return VLMPubNodeLinkFactory(node, node.Publication.PubOptions.IncludeStandaloneVLMLinks, node.Publication.PubOptions.IncludePublisherVLMLinks);
        }

        public CollectionBase VLMPubNodeLinkFactory(IPubNode node, bool includeGeneric, bool includeSpecific)
        {
            // A node without a PDF rendition yields null rather than an empty collection.
            if (node.PDFDmsRendition == null) return null;
            LM_HyperLinkCollection linkCollection = new LM_HyperLinkCollection(node);
            // includeGeneric goes to the factory, while includeSpecific is applied by the loop
            // below.
            IEnumerable links = GetLinkFactory().GetHyperLinks(node.PDFDmsRendition, node.Publication, includeGeneric);
            foreach (var linkObj in links)
            {
                IHyperLink link = linkObj as IHyperLink;
                // With includeSpecific false, every link related to the node's publication is
                // skipped, leaving only unrelated ones.
                if (!includeSpecific && link.IsRelated(node.Publication)) continue;
                linkCollection.Add(link);
            }
            return linkCollection;
        }
    }
}
