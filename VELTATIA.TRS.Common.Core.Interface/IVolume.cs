using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Interface for the Volume class.
	/// </summary>
	/// <remarks>
	/// Implemented by <see cref="TRS.BL.Core.Volume">Volume</see>.
	/// </remarks>
	public interface IVolume : INamedObject, IWCFObject<IpubVolume>
	{
		#region Properties

		/// <summary>
		/// Gets or sets a value that indicates if the Volume is locked (true) or not (false).
		/// This property is used at the client-side to check the Volume's lock status. 
		/// </summary>
		bool IsLocked { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates if the Volume is grouped (true) or not (false).
		/// This property is used at the client-side to check the Volume's group status. 
		/// </summary>
		bool IsGrouped { get; set; }
		/// <summary>
		/// True when IsLocked or IsGrouped is set, from the client-side flags.
		/// </summary>
		bool IsLockedOrGrouped { get; }
	
		/// <summary>
		/// Gets or sets a value that indicates if the Volume is locked (true) or not (false).
		/// This property is used at the server-side to lock and unlock it into the Database.
		/// </summary>
		/// <remarks>
		/// Internal use.
		/// </remarks>
		bool IsLockedFromDB { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates if the Volume is grouped (true) or not (false).
		/// This property is used at the server-side to group and ungroup it into the Database.
		/// </summary>
		/// <remarks>
		/// Internal use.
		/// </remarks>
		bool IsGroupedFromDB { get; set; }
		/// <summary>
		/// The same check, made on the values stored in the database.
		/// </summary>
		bool IsLockedOrGroupedFromDB { get; }

		/// <summary>
		/// True if this volume is created and set by the user, otherwise (default) false.
		/// </summary>
		bool IsUserCreated { get; set; }

		/// <summary>
		/// Shows whether a handler for volume lock changes has been attached, so it is not attached
		/// twice.
		/// </summary>
		bool VolumeLockedChangedEventAdded { get; }

		/// <summary>
		/// Returns true if this volume is overloaded, false otherwise
		/// </summary>
		bool IsOverloaded { get; }

		/// <summary>
		/// The absolute 'global' coverPage, if such exists.
		/// </summary>
		/// <remarks>
		/// In similarity to the <see cref="TableTemplate"/> and the <see cref="MasterPage"/>, the
		/// coverpage can be specified on three different levels: 
		/// per volume, per publication, and per application. Which one that is used, is determined by the deeper level
		/// settings, if any exists, but the publication has precedence over the application template.
		/// </remarks>
		ICoverNode CoverNode { get; set; }

		/// <summary>
		/// The cover page content; CoverNode is the node in the volume that carries it.
		/// </summary>
		ICoverPage CoverPage { get; set; }

		/// <summary>
		/// 获取Volume的最后一个node(自动计算) 作为EndNode
		/// </summary>
		IPubNode EndNode { get; }

		/// <summary>
		/// The absolute 'global' masterpage, if such exists.
		/// </summary>
		/// <remarks>
		/// In similarity to the <see cref="TableTemplate"/> and the <see cref="CoverPage"/>, 
		/// the master page can be specified on three different levels: one each per volume, publication, and application.
		/// Which one that is used, is determined by the deeper level
		/// settings, if any exists, but the deepest is the volume.
		/// </remarks>
		IMasterPage MasterPage { get; set; }

		/// <summary>
		/// Tells which level the master page in effect comes from.
		/// </summary>
		MasterPageType MasterPageType { get; set; }
		/// <summary>
		/// Counts of nodes, pages, slips and tabs, worked out from the volume's current nodes.
		/// </summary>
		int NodesCount { get; }
		/// <summary>
		/// Output location for the volume's rendered file.
		/// </summary>
		string OutputLocation { get; set; }

		/// <summary>
		/// 自动计算出Volume的最后一个node
		/// </summary>
		/// <remarks>
		/// This node is used for nodes that do not belong to any volume (overflow)
		/// and to keep other volumes fixed in size.
		/// </remarks>
		IPubNode OverflowNode { get; }
		/// <summary>
		/// Total pages in the volume.
		/// </summary>
		int PageCount { get; }
		/// <summary>
		/// The publication that owns this volume and supplies the settings it inherits.
		/// </summary>
		IPublication Publication { get; set; }
		int SlipsCount { get; }
		/// <summary>
		/// A double, so a volume can be given an order between two existing values without
		/// renumbering the rest.
		/// </summary>
		double SortOrder { get; set; }

		/// <summary>
		/// 获取Volume的第一个node(自动计算) 作为StartNode
		/// </summary>
		IPubNode StartNode { get; }
		/// <summary>
		/// Number of tabs in the volume.
		/// </summary>
		int TabsCount { get; }

		/// <summary>
		/// This array is filled with TableNodes when table nodes for this volume 
		/// have been removed due to a failed pdf or word generation.
		/// </summary>
		ArrayList TableNodes { get; set; }
		/// <summary>
		/// PDF version used when the volume output is written.
		/// </summary>
		string OutputPDFVersion { get; set; }
		IDmsRendition OutputDmsRendition { get; set; }
		/// <summary>
		/// A separate rendition of the volume output for printing.
		/// </summary>
		IDmsRendition PrinterOutputDmsRendition { get; set; }
		#endregion

		/// <summary>
		/// Builds the volume tables of contents; the overload with flags can also add the overall
		/// TOC and the cover.
		/// </summary>
		void CreateVolumeTable();
		void CreateVolumeTable(bool createOverAllToc);
		void CreateVolumeTable(bool createOverAllToc, bool createCover);

		/// <summary>
		/// 创建Volume的cover页 并链接CoverPage
		/// </summary>
		void CreateCoverNode();

		/// <summary>
		/// Delete the TOC nodes for this Volume nodes.
		/// </summary>
		void DeleteVolumeTable();

		/// <summary>
		/// Delete the TOC nodes for this <see cref="Volume"/>.
		/// </summary>
		/// <param name="deleteCover">if true the document coverpage is included in the delete</param>
		void DeleteVolumeTable(bool deleteCover);
		/// <summary>
		/// The compress flag is used when the table nodes are removed.
		/// </summary>
		void DeleteVolumeTable(bool deleteCover, bool compress);
		/// <summary>
		/// The compressVolumes flag is used when the cover node is removed.
		/// </summary>
		void DeleteCoverNode(bool compressVolumes);

		/// <summary>
		/// 更新Volume的cover页
		/// </summary>
		void UpdateCoverPage();
		/// <summary>
		/// Makes a fallback volume for a publication.
		/// </summary>
		IVolume CreateDefaultVolume(IPublication publication);

		/// <summary>
		/// Returns the volume TOC table node with a specified content type.
		/// </summary>
		/// <param name="conType"></param>
		/// <returns></returns>
		ITableNode GetVolumeTableNodeWithContentType(TableContentType conType);

		/// <summary>
		/// Sets the name of this volume using the format string
		/// from the publication.
		/// </summary>
		/// <param name="volumeFormat"></param>
		/// <returns></returns>
		bool SetNameUsingFormatString(string volumeFormat);

		/// <summary>
		/// Returns true if adding a node would result in an overflow
		/// </summary>
		/// <returns></returns>
		bool IsOverflowOnAdd(IPubNode pubNode);

		/// <summary>
		/// Reloads the volume's state.
		/// </summary>
		void Refresh();

		/// <summary>
		/// Since this property is false when it was set true in database
		/// by others. This property is told database last time and get current value
		/// </summary>
		void GetVolumeStatusFromDB();

		/// <summary>
		/// manual refresh the output object after save dms
		/// </summary>
		void RefreshOutputObject();
		/// <summary>
		/// Gets the volume's nodes for a keyword as a sorted list.
		/// </summary>
		SortedList GetNodes(string keyword);
	}
}
