/*
 * Base for links owned by a source leaf, lazily resolving and caching the link's target leaf and
 * whether the link is generic. TargetLeaf first loads a leaf by the key the link gives for the
 * source, then falls back to selecting a leaf by the link's target rendition key within the
 * source's submission.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public abstract class LeafLink : ILeafLink
	{
		/// <summary>
		/// Injected by Unity; it must be set before TargetLeaf is read.
		/// </summary>
		[Dependency]
		public Func<IObjectGenerator> ObjectGeneratorService { get; set; }

		public ILink Link { get; } = null;

		public virtual ILeaf SourceLeaf { get; } = null;
		private ILeaf _targetLeaf = null;

		private readonly NullableBool _isGeneric = new NullableBool();

		protected LeafLink(ILeaf sourceLeaf, ILink link)
		{
			SourceLeaf = sourceLeaf;
			Link = link;
		}

		public virtual ILeaf TargetLeaf
		{
			get
			{
				// Locks on the source leaf so concurrent readers resolve and store the target
				// together; a null result is retried on the next read.
				lock (SourceLeaf)
				{
					if (_targetLeaf == null)
					{
						var dbNullHelper = new DBNullHelper();

						var iLeaf = Link.GetTargetLeafKey(SourceLeaf);
						_targetLeaf = dbNullHelper.IsNull(iLeaf) ? null : ObjectGeneratorService().GetLeafInfo(iLeaf);

						if (_targetLeaf == null)
						{
							var lRend = Link.TargetRenditionKey;
							_targetLeaf = dbNullHelper.IsNull(lRend) ? null : SourceLeaf.Submission.SelectSingleLeaf(lRend);
						}
					}
				}
				return _targetLeaf;
			}
		}

		public virtual bool IsGeneric
		{
			get
			{
				if (!_isGeneric.HasValue)
				{
					// Computed once: the link is generic when it is not related to the source
					// leaf's submission.
					_isGeneric.Value = !Link.IsRelated(SourceLeaf.Submission);
				}
				return _isGeneric.Value;
			}
		}

		public abstract void CopyTo(ILeaf targetSourceLeaf, ICopyLinkInfos copyLinkInfos, ITrsLogger logger);
	}
}
