/*
 * Models a volume's cover page node, reading its page count, PDF rendition and page-counting flag
 * from the volume's cover page, or from the publication's cover page when the volume has none. The
 * node has no child nodes and reports -1 as its reference object key. Clone and CreateCoverNode
 * take fresh instances from the injected GetCoverNodeService factory. CreateCoverNode then gives
 * the node a sort order between existing nodes, adds it to a sibling collection and inserts it
 * into the database.
 */
namespace VELTATIA.TRS.Common.Core.Logic
{
	using System;
	using System.Collections;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Data.Domain;
	using VELTATIA.TRS.Common.Data.Interface.Enums;
	using VELTATIA.TRS.Common.Data.Interface;
	using log4net;
    using global::Unity;

    public class CoverNode : PubNode, ICoverNode
    {
		/// <summary>
		/// Injected factory supplying new ICoverNode instances for Clone and CreateCoverNode.
		/// </summary>
		[Dependency]
		public Func<ICoverNode> GetCoverNodeService { get; set; }

		public virtual bool CountAsPage {
			get {
				// The volume's cover page takes precedence over the publication's; with neither,
				// an error is logged and false returned.
				if (this.Volume.CoverPage != null)
					return this.Volume.CoverPage.CountAsPage;

				if (this.Publication.CoverPage != null)
					return this.Publication.CoverPage.CountAsPage;

				_logger.Error("ERROR - PUBLICATION\tCOVER PAGE CORRUPT - RECREATE COVER PAGES");
				return false;
			}
		}

		private readonly ILog _logger = LogManager.GetLogger(typeof(CoverNode));

        public CoverNode() : base(NodeType.Cover) {}

        public override SortedList ChildNodes {
            get { return null; }
        }

        public override IDmsRendition PDFDmsRendition {
            get {
                // Without a volume cover page the publication's cover document is used.
                if (this.Volume.CoverPage == null)
                    return this.Volume.Publication.CoverPage.Document;
				
                return this.Volume.CoverPage.Document;
            }
        }

        public override NodeType NodeType {
            get { return NodeType.Cover; }
        }

        public override int PageCount {
            get {
                // Returns 0 when the applicable cover page is excluded from counting or has no
                // document, else 1; when neither volume nor publication has a cover page the
                // result is also 1.
                if (this.Volume.CoverPage != null) {
                    if (!this.Volume.CoverPage.CountAsPage)
                        return 0;

                    if (this.Volume.CoverPage.Document == null)
                        return 0;
                }
                else if (this.Publication.CoverPage != null) {
                    if (!this.Publication.CoverPage.CountAsPage)
                        return 0;

                    if (this.Publication.CoverPage.Document == null)
                        return 0;
                }

                return 1;
            }
        }

        public override long ReferenceObjectKey {
            get { return -1; }
        }

        public override bool OmitFromTable {
            // The data model's OmitFromToc value is turned into a bool with Convert.ToBoolean.
            get { return Convert.ToBoolean(DataModel.OmitFromToc); }
        }

        public override IPubNode Clone() {
			// Only name, sort order, node number, short title and output mapping are copied;
			// anything else stays as the factory set it.
			var coverNode = GetCoverNodeService();
			coverNode.Name = Name;
			coverNode.SortOrder = SortOrder;
			coverNode.NodeNumber = NodeNumber;
			coverNode.ShortTitle = ShortTitle;
			coverNode.OutputMapping = OutputMapping;
			return coverNode;
        }

		public virtual ICoverNode CreateCoverNode(IVolume volume) {
			ICoverNode coverNode = GetCoverNodeService();
			coverNode.Name = "Cover Page";
            coverNode.Volume = volume;

			double newSortOrder;

			// The cover goes just before the start node: half its order when it has no previous
			// sibling (4 gives 2), or else the midpoint with that sibling (3 and 4 give 3.5).
			var startPubNode = volume.StartNode;
			if (startPubNode != null)
			{
				if (startPubNode.PreviousSibling == null)
					newSortOrder = startPubNode.SortOrder / 2.0;
				else
					newSortOrder = (startPubNode.PreviousSibling.SortOrder + startPubNode.SortOrder) / 2.0;
				
				coverNode.SortOrder = newSortOrder;

				// Added to the sibling collection only when it is a PubNodeCollection.
				if (startPubNode.Siblings is PubNodeCollection childPubNodes)
					childPubNodes.Add(coverNode);
			}
			else
			{
				// For a volume with no start node, the cover goes before the next volume's first
				// node. Otherwise it goes after the previous volume's last node, e.g. 7 gives 8
				// when that node is last. With neither volume holding nodes, it goes first under
				// the root with sort order 1.
				if (volume.Publication.Volumes is VolumeCollection volumes)
				{
					var volumeAfter = volumes.GetNext(volume);
					var volumeBefore = volumes.GetPrevious(volume);

					if (volumeAfter != null && volumeAfter.StartNode != null)
					{
						var firstPubNodeInFollowVolume = volumeAfter.StartNode;
						// Only reached when the next volume has a start node.
						if( firstPubNodeInFollowVolume.PreviousSibling == null)
							newSortOrder = firstPubNodeInFollowVolume.SortOrder / 2.0;
                        else
							newSortOrder = (firstPubNodeInFollowVolume.PreviousSibling.SortOrder + firstPubNodeInFollowVolume.SortOrder) / 2.0;
						
						coverNode.SortOrder = newSortOrder;

						if (firstPubNodeInFollowVolume.Siblings is PubNodeCollection childPubNodes)
							childPubNodes.Add(coverNode);
					}
					else if(volumeBefore != null && volumeBefore.EndNode != null)
					{
						var lastPubNodeInPrecedeVolume = volumeBefore.EndNode;
						// With a following sibling the midpoint is used, e.g. 7 and 9 give 8.
						if (lastPubNodeInPrecedeVolume.NextSibling == null)
							newSortOrder = lastPubNodeInPrecedeVolume.SortOrder + 1;
						else
							newSortOrder = (lastPubNodeInPrecedeVolume.SortOrder + lastPubNodeInPrecedeVolume.NextSibling.SortOrder) / 2.0;
						
						coverNode.SortOrder = newSortOrder;

						if (lastPubNodeInPrecedeVolume.Siblings is PubNodeCollection childPubNodes)
							childPubNodes.Add(coverNode);
					}
					else
					{
						newSortOrder = 1;
						coverNode.SortOrder = newSortOrder;
						if (volume.Publication.RootNode.ChildNodes is PubNodeCollection childPubNodes)
							childPubNodes.Add(coverNode);
					}
				}
			}

			// The database insert runs on every path, even when no collection received the node.
			coverNode.InsertDb();

			return coverNode;
		}
	}
}
