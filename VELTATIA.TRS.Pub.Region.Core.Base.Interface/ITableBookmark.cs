/*
 * One bookmark in a generated table. It holds the table node, title, left padding, destination
 * page, location, node id, page number, virtual flag, action type and a page counter.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
	public interface ITableBookmark
	{
		IPubNode TableNode
		{
			get;
			set;
		}
		string Title
		{
			get;
			set;
		}
		int LeftPadding
		{
			get;
			set;
		}
		int DestPage
		{
			get;
			set;
		}
		string Location
		{
			get;
			set;
		}
		long NodeId
		{
			get;
			set;
		}
		int PageNumber
		{
			get;
			set;
		}
		bool IsVirtual
		{
			get;
			set;
		}
		ActionType Type
		{
			get;
			set;
		}
		IPageCounter PageCounter
		{
			get;
			set;
		}

	}
}
