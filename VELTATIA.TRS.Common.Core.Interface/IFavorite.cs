using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Summary description for IFavorite.
	/// </summary>
	public interface IFavorite : IWCFObject<VelvovoFavorite>, INamedObject, IIdObject, IDisposable
	{
		string Title { get; set; }
		string Link { get; set; }
		DateTime LastUpdate { get; set; }
		DateTime LastCheckDate { get; set; }
		/// <summary>
		/// An int here, not a bool as in IDocument.IsDeleted.
		/// </summary>
		int IsDeleted { get; set; }
		IProducts Product { get; set; }
		FavoritesAccessType AccessType { get; set; }
		IUser User { get; set; }

		CollectionBase GetFavorites(IUser user, bool checkProductSpecific);
		/// <summary>
		/// Product and access type are passed as raw longs, where the other overload takes a
		/// product-specific flag.
		/// </summary>
		CollectionBase GetFavorites(IUser user, long pid, long accesstype);
	}
}
