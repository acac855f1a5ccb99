using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Interface for TableContent.
	/// </summary>
	public interface ITableContent: INamedObject, IIdObject, ICloneable, IWCFObject<IpubToccontent>
	{
		#region Properties

		/// <summary>
		/// The table this content belongs to.
		/// </summary>
		ITable Table { get; set; }

		/// <summary>
		/// If pdf content is attached this will hold all included bookmarks.
		/// </summary>
		string BookmarkLevels { get; set; }
		/// <summary>
		/// Key of the object that ReferenceObject resolves; the caller must cast ReferenceObject to
		/// the type it expects.
		/// </summary>
		long ReferenceObjectKey { get; set; }

		/// <summary>
		/// Get the refering application part/document/case.
		/// Retuns the refering object under the apropriate object type.
		/// </summary>
		object ReferenceObject { get; }

		/// <summary>
		/// PDF with all the added nodes. 
		/// </summary>
		IDmsRendition PdfDocument { get; set; }

		/// <summary>
		/// Word document with all the added nodes. 
		/// </summary>
		IDmsRendition WordDocument { get; set; }

		/// <summary>
		/// The rules..
		/// </summary>
		CollectionBase MatchRules { get; set; }

		/// <summary>
		/// 'Go to level'-nr
		/// e.g. pdf bookmarks level parameter
		/// </summary>
		int GoToLevel { get; set; }
		#endregion
	}
}
