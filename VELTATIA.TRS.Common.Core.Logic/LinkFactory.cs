using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// provides a base for link retrieval
	/// </summary>
	public class LinkFactory
	{
		/// <summary>
		/// constructor
		/// </summary>
		public LinkFactory()
		{}

		/// <summary>
		/// GetHyperLinks
		/// </summary>
		/// <param name="rendition"></param>
		/// <param name="nodeContainer"></param>
		/// <param name="includeGeneric"></param>
		/// <returns></returns>
		public virtual IEnumerable<IHyperLink> GetHyperLinks(IDmsRendition rendition, INodeContainer nodeContainer, bool includeGeneric)
		{
			// Default provider returns an empty array rather than null so callers can enumerate
			// without a null check. Derived classes supply real links.
			return new IHyperLink[0];
		}

		/// <summary>
		/// GetBookmarks
		/// </summary>
		/// <param name="rendition"></param>
		/// <param name="nodeContainer"></param>
		/// <param name="includeGeneric"></param>
		/// <returns></returns>
		public virtual IBookmark[] GetBookmarks(IDmsRendition rendition, INodeContainer nodeContainer, bool includeGeneric)
		{
			// Empty array, never null, for the same reason as GetHyperLinks.
			return new IBookmark[0];
		}

		/// <summary>
		/// DeleteHyperLinks
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public virtual int DeleteHyperLinks(INode node)
		{
			// Returns a count of deleted items; the base class deletes nothing, so it is always 0.
			return 0;
		}
		
		/// <summary>
		/// DeleteBookmarks
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public virtual int DeleteBookmarks(INode node)
		{
			// Base count of deleted bookmarks is always 0; derived classes override to do real
			// deletes.
			return 0;
		}

		/// <summary>
		/// DeleteBookmarks
		/// </summary>
		/// <param name="node"></param>
		/// <param name="deleteGeneric"></param>
		/// <returns></returns>
		public virtual int DeleteBookmarks(INode node, bool deleteGeneric)
		{
			// The deleteGeneric flag is ignored here; the result is always 0.
			return 0;
		}

	}
}
