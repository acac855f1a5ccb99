/*
 * Copies a hyperlink from its source leaf onto another leaf by first deciding which leaf the
 * copied link should point to, then handing off to the hyperlink's own CopyTo. The target is tried
 * in order: the key mapped by copyLinkInfos, the original target when it sits in another
 * application, a compatible leaf from copyLinkInfos, and finally, only when ForceCopyLinks is set,
 * a shallow clone of the original with negated IDs.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class LeafHyperLink : LeafLink, ILeafHyperLink
	{
		public virtual IHyperLink HyperLink { get; } = null;

		public LeafHyperLink(ILeaf leaf, IHyperLink hyperLink)
			: base(leaf, hyperLink)
		{
			HyperLink = hyperLink;
		}

		public override void CopyTo(ILeaf targetSourceLeaf, ICopyLinkInfos copyLinkInfos, ITrsLogger logger)
		{
			var targetLeaf = TargetLeaf;

			if (targetLeaf != null)
			{
				var iTargetLeafID = copyLinkInfos.GetTargetLeafKey(targetLeaf);

				// long.MaxValue is treated as "no mapped key"; a target in a different application
				// than the source then keeps its own ID.
				if (iTargetLeafID == long.MaxValue)
				{
					if (SourceLeaf.Submission.Application.ID != TargetLeaf.Submission.Application.ID)
						iTargetLeafID = targetLeaf.ID;
				}

				if (iTargetLeafID != long.MaxValue)
				{
					targetLeaf = ObjectGeneratorService().GetLeafInfo(iTargetLeafID);
				}
				else
				{
					targetLeaf = copyLinkInfos.GetCompatibleTargetLeaf(TargetLeaf, targetSourceLeaf);

					if (targetLeaf == null)
					{
						var logMessage = new LogMessages().TargetNotFound;
						var logEntry = new Logging.LogEntry.LogEntry(logMessage);

						logEntry.AddArgument("Target HRef", TargetLeaf.HRef);
						logEntry.AddArgument("Source HRef", SourceLeaf.HRef);
						logEntry.AddArgument("Link Text", HyperLink.LinkText);
						// Logged as PageNumber + 1, so a page number of 0 is reported as 1.
						logEntry.AddArgument("Page Number", (HyperLink.PageNumber + 1).ToString());

						logger?.Warn(logEntry);

						if (!copyLinkInfos.ForceCopyLinks)
							return;

						targetLeaf = TargetLeaf.ShallowClone();

						targetLeaf.ID *= -1;
						targetLeaf.DmsRendition.ID *= -1;
					}
				}
			}

			if (SourceLeaf.DmsRendition == null || targetSourceLeaf == null || targetSourceLeaf.DmsRendition == null)
				return;

			// A generic link is not copied when source and target share the same rendition ID.
			if (SourceLeaf.DmsRendition.ID == targetSourceLeaf.DmsRendition.ID && IsGeneric)
				return;

			HyperLink.CopyTo(targetSourceLeaf, targetLeaf, IsGeneric, copyLinkInfos.User);
		}
	}
}
