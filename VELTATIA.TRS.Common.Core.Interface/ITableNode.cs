/*
 * Contract for a publication node that stands for a generated table. It exposes the owning table's
 * settings read-only and gathers the node data that fills the table. It also uploads the produced
 * PDF and Word files as renditions. It creates or removes table nodes per selected node, per
 * volume, across a publication, or as overall tables, and most creation methods take an
 * onlyCreateMissing flag.
 */
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ITableNode : IPubNode, IWCFObject<IpubNode>
	{
		bool AddParentNode { get; }
		TableContentType ContentType { get; }
		bool DoNotLinkExtraColumns { get; }
		bool IgnoreEmptyOutlineNodes { get; }
		bool IncludeTableNodes { get; }
		bool IsAutoTable { get; }
		TableType TableType { get; }
		bool UseNodeNumber { get; }
		bool UseShortNodeTitle { get; }
		BookmarkOptions BookmarkOptions { get; set; }

		ITableContent TableContent { get; set; }

		CollectionBase GetTableDocumentData(ILogWriter logger, bool display);
		/// <summary>
		/// This overload reports success as a bool and hands the collected nodes out through
		/// allNodes; keepOmittedNodes decides whether omitted nodes stay in that list.
		/// </summary>
		bool GetTableDocumentData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes);

		/// <summary>
		/// Saves a pdf-file associated with this TableNode.
		/// Upload the PDF-file.
		/// </summary>
		/// <param name="pdfFilePath"></param>
		/// <param name="outputFolder"></param>
		/// <param name="wordFile"></param>
		/// <param name="pages"></param>
		/// <param name="logWriter"></param>
		/// <returns></returns>
		bool UploadPDFTable(string pdfFilePath, DmsFolder outputFolder, DmsFile wordFile,
			int pages, ILogWriter logWriter);

		/// <summary>
		/// wordFile is passed by ref, so the method can replace the caller's DmsFile.
		/// UploadPDFTable takes its Word file by value.
		/// </summary>
		bool UploadWordTable(string wordFilePath, DmsFolder dmsFolder, ref DmsFile wordFile, ILogWriter logWriter);

		IDmsRendition CreateDmsObject(DmsFile dmsFile);
		/// <summary>
		/// Unlike CreateDmsObject, this one also takes the page count of the file.
		/// </summary>
		IDmsRendition CreateDmsRendition(DmsFile inFile, int pages);

		ITableNode CreateTableNode(IPubNode selectedNode, TableType tableType, TableContentType conType);
		ITableNode CreateAllPurposeTableNode(IPubNode selectedNode, TableContentType conType);

		void CreateAllVolumeTableNodes(IPublication pub, bool onlyCreateMissing);
		void CreateAllVolumeTableNodeWithType(IPublication pub, TableContentType conType, bool onlyCreateMissing);
		ArrayList CreateVolumeTableNodes(IVolume volume, bool onlyCreateMissing);
		ArrayList CreateVolumeTableNode(IVolume volume, TableContentType conType, bool onlyCreateMissing);
		void CreateAllOverallTableNodes(IPublication publication, bool onlyCreateMissing);
		void CreateOverallTableNode(IPublication publication, TableContentType conType, bool onlyCreateMissing);

		/// <summary>
		/// As above; an error is given to the caller only with showMessageIfError set, else it is
		/// logged and the creation goes on.
		/// </summary>
		void CreateAllVolumeTableNodeWithType(IPublication pub, TableContentType conType, bool onlyCreateMissing = true, bool showMessageIfError = false);
		/// <summary>
		/// These overloads share their first three parameters with the earlier declarations. A call
		/// giving exactly three arguments binds to the earlier overload, because C# prefers the
		/// candidate that needs no default values.
		/// </summary>
		void CreateOverallTableNode(IPublication publication, TableContentType conType, bool onlyCreateMissing = true, bool showMessageIfError = false);

		void RemoveAllTableNodes(IPublication pub, TableType tableType, TableContentType conType);
	}
}
