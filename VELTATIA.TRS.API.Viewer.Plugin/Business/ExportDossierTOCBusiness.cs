/*
 * Builds table-of-contents exports for a dossier and writes them as CSV, Excel, PDF or HTML files.
 * GetExportDossierTOC reads the dossier through the dossier manager page by page. Once loading is
 * complete, it turns each leaf the user may read into a row, after applying the module,
 * selected-node and view-mode rules. ExportAllSequenceTOC groups those rows by sequence and hands
 * them to ExportToFormat. ExportToFormat writes one file per group into a session folder under the
 * common session folder, 100 groups per call, and zips the folder after the last page of an
 * all-sequences export. Metadata rows come from ReportSourceMetadata, which caches metadata
 * display names on the instance, and every export records an audit trail entry.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models.DossierView;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using EctdMetadata = VELTATIA.TRS.Viewer.Ectd.Entity.Metadata;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// One instance keeps the metadata display-name dictionary after its first use. Later metadata
    /// exports on the same instance reuse those names and do not query the database again.
    /// </summary>
    public class ExportDossierTOCBusiness : BaseBusiness
    {
        static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(ArchiveRepositoryManager));
        /// <summary>
        /// Maps a metadata key to its display name. It is null until ReportSourceMetadata first
        /// fills it from GetMetadataDisplayNames, and it is then kept for the life of the instance.
        /// </summary>
        Dictionary<string, string> ListMetadataDisplayName;


        #region Properties

        /// <summary>
        /// Resolved by Unity and read lazily. The service helper is only touched when
        /// ExportToFormat needs the common session folder.
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        protected Func<Microsoft.Extensions.Localization.IStringLocalizerFactory> LocalizerFactory { get; set; }
        #endregion
        /// <summary>
        /// Source of every dossier read in this class: paged TOC reads, full reads for deleted
        /// leaves and in-progress dossiers, and dossier entity lookups for audit entries.
        /// </summary>
        private readonly DossierManager _dossierManager;
        private IAdvancedSearchDBAccess _dbAccess;
        protected Dictionary<string, TemplateNode> _templateNodeMapping;
        /// <summary>
        /// Timestamp pattern used by both file-name builders: four-digit year, month, day, an
        /// underscore, then 24-hour hours, minutes and seconds. Two exports of the same dossier and
        /// sequence in the same second get the same name.
        /// </summary>
        string _format = "yyyyMMdd_HHmmss";

        public ExportDossierTOCBusiness(DossierManager dossierManager)
        {
            _dossierManager = dossierManager;
            // The search data access is resolved once per instance with the constructor argument
            // false. Its only use here is loading metadata display names.
            _dbAccess = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<object>() { false });
            _templateNodeMapping = new Dictionary<string, TemplateNode>();
        }

        #region Properties

        /// <summary>
        /// Each read resolves a new audit data access and a new audit business object wrapping it,
        /// so callers get a fresh pair every time rather than a shared one.
        /// </summary>
        protected IAuditTrailBusiness AuditTrailBusiness
        {
            get
            {
                var auditTrailDBAccess = DIContainerAccess.Instance.Resolve<IAuditTrailDBAccess>(new List<object>() { false });
                return DIContainerAccess.Instance.Resolve<IAuditTrailBusiness>(new List<object>() { auditTrailDBAccess });
            }
        }

        #endregion


        /// <summary>
        /// Column titles for TOC exports. The CSV writer emits fields in this same order. The Excel
        /// writer takes its data cells from ExportDossierTOCModel properties by reflection, so
        /// those headings line up only while the remaining properties come back in this order.
        /// </summary>
        private List<string> _exportFileHeader = new List<string>()
        {
            "Element Name",
            "File Title",
            "File Name",
            "Sequence",
            "Life Cycle Operator" 
        };

        /// <summary>
        /// Column titles for metadata exports. The Excel metadata writer writes every
        /// ReportMetadataModel property in reflection order under these headings, so the model's
        /// property order must match this list.
        /// </summary>
        private List<string> _exportMetadataHeader = new List<string>()
        {
            "Application" ,
            "Sequence Number",
            "Metadata Type" ,
            "Medadata Name" ,
            "Metadata Value"
        };
        /// <summary>
        /// Inner padding in points on every side of a PDF cell. Wrap widths subtract twice this
        /// value so that wrapped lines fit the padded text rectangle drawn by DrawCell.
        /// </summary>
        private readonly double PDF_MARGIN = 5;
        /// <summary>
        /// Regions listed here switch both PDF writers from the Tinos font to the Arial-UnicodeMS
        /// font at different sizes.
        /// </summary>
        string[] RegionFontUnicode = new[] { "CN", "JP", "UA", "TH", "SG", "TW" };
        /// <summary>
        /// Works as a paged call. While the dossier manager still reports pages or leaves to load,
        /// it returns only the paging state with an empty row list, and the caller repeats the call
        /// with the returned NextPage and NextLeaf. Once loading is complete, it builds the
        /// filtered, sorted rows and attaches cloned submissions for the sequences in view.
        /// </summary>
        public ExpandTOCModel GetExportDossierTOC(RequestExportDossierTOCModel model)
        {
            // NextLeaf and NextPage start at -1, which callers treat as "nothing left to load".
            // Only values above zero make a caller come back.
            ExpandTOCModel allExportReportData = new ExpandTOCModel() { ExportReportData = new List<ExportDossierTOCModel>(), NextLeaf = -1, NextPage = -1, SubmissionNumber = "" };

            long dossierKey = model.DossierKey;
            string SubmisisonNumber = string.Empty;
            // A single-sequence view does not page by submission, so the page counter is forced to
            // -1 whatever the request carries.
            int nextPage = model.TreeView == "Single" ? -1 : model.NextPage;
            int nextLeaf = model.NextLeaf;

            var nodeContentMapping = new NodeContentDictionary();

            var readingMode = ReadModeType.CheckedIn;

            // Both counters are passed by reference and updated by the dossier manager. The
            // submission number comes back through the out parameter.
            var ectdApp = _dossierManager.GetDossierByPaging(
                model.DossierKey, model.DossierType, EctdProcessMode.DocTOC, out SubmisisonNumber,
                ref nextPage, ref nextLeaf, model.Langcode, model.SequenceNumber, "", model.Module, readingMode, model.TreeView);

            if (ectdApp == null)
            {
                return allExportReportData;
            }
            allExportReportData.SubmissionNumber = SubmisisonNumber;
            allExportReportData.NextPage = nextPage;
            allExportReportData.NextLeaf = nextLeaf;
            // A positive counter on either axis means the dossier is only partly loaded. Returning
            // now, before any rows are built, prevents exporting an incomplete tree.
            if (allExportReportData.NextLeaf > 0 || allExportReportData.NextPage > 0)
            {
                return allExportReportData;
            }

            Dictionary<string, bool> leafExisted = new Dictionary<string, bool>();
            List<ExportDossierTOCModel> exportReportData = new List<ExportDossierTOCModel>();
            List<Leaf> modifiedLeaves = new List<Leaf>();
            // The stored dossier supplies per-submission module privileges. If it is null, or
            // lacks a sequence, every section of that sequence counts as unreadable and yields no
            // rows.
            var dbEctd = _dossierManager.GetDBEctdApplication(ectdApp.DossierKey, dossierType: model.DossierType);
            // Descending order only changes the order in which rows are collected. The final
            // stable sort by element name keeps this order only among rows with equal element
            // names.
            var summarries = model.IsOrderDescending ? ectdApp.Submissions.Values.Reverse().ToList() : ectdApp.Submissions.Values.ToList();
            List<Submission> listSequence = new List<Submission>();
            // Single view needs a requested sequence that exists in the loaded dossier. Otherwise
            // it returns an empty row list without the Submission entries.
            if (model.TreeView == "Single")
            {
                if (!string.IsNullOrEmpty(model.SequenceNumber) && ectdApp.Submissions != null && ectdApp.Submissions.ContainsKey(model.SequenceNumber))
                {
                    listSequence.Add(ectdApp.Submissions[model.SequenceNumber]);
                }
                else
                {
                    allExportReportData.ExportReportData = exportReportData;
                    return allExportReportData;
                }
            }

            foreach (var summary in model.TreeView == "Single" ? listSequence : summarries)
            {
                var sequenceNumber = summary.SequenceNumber;
                foreach (var section in summary.TreeNodeTitleList)
                {
                    // Turns the section key into a slash-separated path of titles in the requested
                    // language. Slashes inside a title are escaped as "&47;" so that the path
                    // keeps its segment boundaries.
                    string sectionDescription = GetSectionDescription(section, summary.TreeNodeTitleIdList, ectdApp.DossierType, model.Langcode);
                    var sectionPrivilege = false;
                    if (dbEctd != null)
                    {
                        if (dbEctd.Submissions != null && dbEctd.Submissions.ContainsKey(summary.SequenceNumber))
                        {
                            // Privilege is decided from the first character of the section
                            // description, mapped to the module flags of the stored submission.
                            sectionPrivilege = CanReadSection(dbEctd.Submissions[summary.SequenceNumber], sectionDescription);
                        }
                    }
                    if (sectionPrivilege && summary.AllNodeContent != null)
                    {
                        foreach (Leaf leaf in summary.AllNodeContent[section].Where(l => l is Leaf))
                        {

                            // A leaf is skipped when a specific module is requested and the leaf's
                            // Module string differs from the module's name. Requesting All keeps
                            // every leaf.
                            if (!model.Module.Equals("") && model.Module != ModuleType.All)
                            {
                                if (model.Module.ToString() != leaf.Module)
                                {

                                    continue;
                                }
                            }


                            if (!string.IsNullOrEmpty(model.SelectdNode))
                            {
                                // Counts the positions where the selected path and the leaf's
                                // parent path have equal segments. Zip stops at the shorter path.
                                // Example: selected "m2/23" and parent "m2/23/s" give pairs
                                // (m2,m2) and (23,23), a count of 2, so the leaf is kept. A parent
                                // path of "m2" gives 1 and is skipped.
                                var count = model.SelectdNode.Split("/").Zip(leaf.TreeParentFullPath.Split("/"), (i, j) => i == j).Count(eq => eq);
                                if (count < model.SelectdNode.Split("/").Count())                               
                                    continue;

                            }

                            var keySection = sequenceNumber + '#' + section + "/" + System.IO.Path.GetFileName(leaf.XlinkHref);

                            var fullTreePath = sectionDescription;

                            // ElementName gets real slashes for display, while TreeFullPath keeps
                            // the escaped description. BuildHTMLString uses the escaped form to
                            // keep a title that contains a slash inside one tree node.
                            ExportDossierTOCModel exportDossierTOCModel = new ExportDossierTOCModel()
                            {
                                ElementName = sectionDescription.Replace(@"&47;", "/"),
                                Sequence = summary.SequenceNumber,
                                FileName = System.IO.Path.GetFileName(leaf.XlinkHref),
                                XlinkHref = leaf.XlinkHref,
                                LifeCycleOperator = leaf.Operation,
                                FileTitle = leaf.Title,
                                LeafId = leaf.LeafId,
                                TreeFullPath = fullTreePath
                            };
                            // A delete leaf carries no content of its own. Its title and file name
                            // are replaced by those of the leaf it deletes, which is loaded from
                            // the sequence that leaf belongs to.
                            if (leaf.Operation == "delete")
                            {
                                long dosKey = dossierKey;
                                string modifiedLeafSequence = leaf.ModifiedLeafSequence;
                                if (summary is VELTATIA.TRS.Viewer.Ectd.Entity.IGroupSubmission)
                                {
                                    var groupSubmission = summary as VELTATIA.TRS.Viewer.Ectd.Entity.IGroupSubmission;
                                    // For a grouped submission, the deleted leaf is looked up
                                    // through the primary sequence, in the primary submission's
                                    // dossier when one is set.
                                    modifiedLeafSequence = leaf.PrimaryModifiedSequence;
                                    dosKey = groupSubmission.PrimarySubmission != null ? groupSubmission.PrimarySubmission.DossierKey : summary.DossierKey;
                                }
                                if (!string.IsNullOrEmpty(modifiedLeafSequence))
                                {
                                    // The read is limited to the one modified sequence and the one
                                    // leaf id, rather than loading the whole dossier.
                                    var modifiedSummaryDossier = _dossierManager.GetFullEctdDossier(dosKey, EctdProcessMode.SummaryTOC, model.DossierType, "", new string[] { modifiedLeafSequence }, leaf.ModifiedLeafId, "");
                                    if (modifiedSummaryDossier != null && modifiedSummaryDossier.Submissions != null && modifiedSummaryDossier.Submissions.ContainsKey(modifiedLeafSequence))
                                    {
                                        var deletedLeaf = modifiedSummaryDossier?.Submissions[modifiedLeafSequence]?.AllNodeContent.GetLeafContent(leaf.ModifiedLeafId, "");
                                        if (deletedLeaf != null)
                                        {
                                            exportDossierTOCModel.FileTitle = deletedLeaf.Title;
                                            exportDossierTOCModel.FileName = System.IO.Path.GetFileName(deletedLeaf.XlinkHref);
                                        }
                                    }
                                }

                            }


                            leafExisted[keySection] = true;
                            // In the current view, every leaf that is not "new" may supersede an
                            // earlier leaf, so it is remembered for the pruning pass below.
                            if (leaf.Operation.ToLower() != "new" && model.TreeView == "CurrentView")
                            {
                                modifiedLeaves.Add(leaf);
                            }
                            exportReportData.Add(exportDossierTOCModel);
                        }
                    }

                }

            }
            if (model.TreeView == "CurrentView")
            {
                // Pruning pass. A delete removes both the leaf it targets and its own row. A
                // replace removes only the target. Example: leaf A is new in 0000 and leaf B in
                // 0001 replaces A, so only B's row stays. If a third leaf later deletes B, both B
                // and the delete row disappear.
                foreach (var findLeaf in modifiedLeaves)
                {
                    switch (findLeaf.Operation.ToLower())
                    {
                        case "delete":
                            exportReportData = exportReportData.Where(s => !s.LeafId.Equals(findLeaf.ModifiedLeafId, StringComparison.InvariantCultureIgnoreCase) && !s.LeafId.Equals(findLeaf.LeafId, StringComparison.InvariantCultureIgnoreCase)).ToList();
                            break;
                        case "replace":
                            exportReportData = exportReportData.Where(s => !s.LeafId.Equals(findLeaf.ModifiedLeafId, StringComparison.InvariantCultureIgnoreCase)).ToList();
                            break;
                    }
                }
            }

            // OrderBy is a stable sort, so rows with the same element name keep their collection
            // order, which follows sequence order (or reversed sequence order).
            allExportReportData.ExportReportData = exportReportData.OrderBy(r => r.ElementName).ToList();
            if (ectdApp.Submissions?.Count > 0)
            {
                // Single view attaches only the requested sequence. Other views attach every
                // loaded submission, in dictionary order.
                foreach (var seq in model.TreeView == "Single" ? new[] { model.SequenceNumber } : ectdApp.Submissions.Values.Select(x => x.SequenceNumber).ToArray())
                {
                    if (!string.IsNullOrEmpty(seq) && ectdApp.Submissions.ContainsKey(seq))
                    {
                        var submission = new Submission();
                        var currentsubmission = ectdApp.Submissions[seq];
                        submission = currentsubmission.CloneObject();
                        //with objects, need to set specifically.
                        submission.IchMetaData = currentsubmission.IchMetaData;
                        submission.RegionInformation = currentsubmission.RegionInformation;
                        allExportReportData.Submission.Add(submission);
                    }
                }
            }

            return allExportReportData;
        }
        /// <summary>
        /// Exports the subtree under the selected node as one file. The same paging contract as
        /// GetExportDossierTOC applies: the method returns only paging state until loading is
        /// complete. Only then does it export, with metadata off and all-sequences off, through
        /// ExportAllSequenceTOC in section mode.
        /// </summary>
        public async Task<FileNameInfo> GetExportDossierTOCSelectedNode(RequestExportDossierTOCModel model)
        {
            FileNameInfo exportSubmisisonByTreenFileName = new FileNameInfo();
            // The stored dossier supplies the name and region used for the file name and the PDF
            // font choice. It is dereferenced without a null check, so the dossier must exist.
            var dbEctdApp = _dossierManager.GetDBEctdApplication(model.DossierKey, dossierType: model.DossierType);
            ExpandTOCModel expandTOCModel = GetExportDossierTOC(model);
            exportSubmisisonByTreenFileName.NextLeaf = expandTOCModel.NextLeaf;
            exportSubmisisonByTreenFileName.NextPage = expandTOCModel.NextPage;
            exportSubmisisonByTreenFileName.SubmissionNumber = expandTOCModel.SubmissionNumber;

            if (expandTOCModel.NextLeaf > 0 || expandTOCModel.NextPage > 0)
            {
                return exportSubmisisonByTreenFileName;
            }
            ExportAllSequenceRequest allExportRequest = new ExportAllSequenceRequest()
            {
                DossierKey = model.DossierKey,
                Langcode = model.Langcode,
                SequenceNumber = model.SequenceNumber,
                State = model.State,
                TreeView = model.TreeView,
                IsExportMetadata = false,
                NextTOCSeq = model.NextTOCSeq,
                DossierName = dbEctdApp.Name,
                ExportReportData = expandTOCModel.ExportReportData,
                ExportType = model.ExportType.ToLower(),
                IsExportAllSeqs = false,
                MetadataColumn = new List<MetadataColumn>(),
                Region = dbEctdApp.Region,
                ReportSourceMetadata = new List<List<ReportMetadataModel>>(),
                SessionId = model.SessionId,
                DossierType = model.DossierType
            };
            // Section mode writes all rows into one file and records an "export-section" audit
            // entry instead of the all-sequences one.
            exportSubmisisonByTreenFileName = await ExportAllSequenceTOC(allExportRequest, true, model.SelectdNode, model.Module);


            return await Task.FromResult(exportSubmisisonByTreenFileName);

        }
        #region Export Medata

        /// <summary>
        /// Builds display rows for one ICH metadata list by reflection. An item with a MetaDataList
        /// dictionary gives one row of bracketed "name: value" pairs, and an ExcipientMDList gives
        /// another. Example: pairs a=x and b=y, with "Alpha" as the display name of a, give
        /// "[Alpha: x] [b: y] ". An exception is logged, and the rows built before it are kept.
        /// </summary>
        private List<ReportMetadataModel> newRowsICH(System.Collections.IList list, Dictionary<string, string> listMetadataName)
        {
            List<ReportMetadataModel> listRow = new List<ReportMetadataModel>();
            if (list == null || list.Count == 0)
            {
                return listRow;
            }
            try
            {
                foreach (var item in list)
                {
                    string strDisplay = "";
                    if (item.GetType().GetProperty("MetaDataList") != null)
                    {
                        var mdList = item.GetType().GetProperty("MetaDataList").GetValue(item, null);
                        if (mdList == null)
                        {
                            continue;
                        }

                        foreach (KeyValuePair<string, string> pair in mdList as Dictionary<string, string>)
                        {
                            // This key is always labelled "Metadata Folder Name", whatever display
                            // name the dictionary holds for it.
                            if (pair.Key == "Appendix 32A Metadata Folder Name")
                            {
                                strDisplay += "[Metadata Folder Name: " + pair.Value + "] ";
                            }
                            else
                            {
                                strDisplay += "[" + (listMetadataName.ContainsKey(pair.Key) ? listMetadataName[pair.Key] : pair.Key) + ": " + pair.Value + "] ";
                            }
                            
                        }
                        listRow.Add(new ReportMetadataModel() { MetadataName = "", MetadataValue = strDisplay, Application = "", SequenceNumber = "", MetadataType = "" });
                    }

                    if (item.GetType().GetProperty("ExcipientMDList") != null)
                    {
                        strDisplay = "";
                        var mdList = item.GetType().GetProperty("ExcipientMDList").GetValue(item, null);
                        if (mdList != null)
                        {
                            foreach (ExcipientMetaData md in mdList as List<ExcipientMetaData>)
                            {
                                strDisplay += "[" + (listMetadataName.ContainsKey(md.Name) ? listMetadataName[md.Name] : md.Name) + ": " + md.Value + "] ";
                            }
                            listRow.Add(new ReportMetadataModel() { MetadataName = "", MetadataValue = strDisplay, Application = "", SequenceNumber = "", MetadataType = "" });
                        }
                    }
                }
            }
            catch (Exception e) 
            {
                _log.Error(e);
            }
            // A heading row goes first, with the category in MetadataName and an empty value, so
            // MetadataToHTML shows it as a bold subheading. A list of any other type gets an empty
            // heading.
            if (listRow.Count > 0)
            {
                string type = "";
                if (list is List<SubstanceMetaData>)
                {
                    type = "Drug Substances";
                }
                else if (list is List<ProductMetaData>)
                {
                    type = "Drug Product";
                }
                else if (list is List<AppendixMetadata>)
                {
                    type = "3.2.A Appendix Metadata";
                }
                else if (list is List<IndicationMetaData>)
                {
                    type = "Indications";
                }
                else if (list is List<NovelExcipientMetaData>)
                {
                    type = "Novel Excipients";
                }
                listRow.Insert(0, new ReportMetadataModel() { MetadataType = "", Application = "", SequenceNumber = "", MetadataName = type, MetadataValue = "" });


            }
            return listRow;
        }
        /// <summary>
        /// Appends the five ICH categories in a fixed order (substances, products, appendix,
        /// indications, novel excipients) and adds an "ICH Metadata" heading row only when at least
        /// one row was produced. ichMetaData is dereferenced directly, so it must not be null.
        /// </summary>
        private List<ReportMetadataModel> GetICHMetaExport(ICHMetaData ichMetaData, string lang, Dictionary<string, string> listMetadataName)
        {
            List<ReportMetadataModel> ichRows = new List<ReportMetadataModel>();

            if (ichMetaData.SubstanceMDList != null && ichMetaData.SubstanceMDList.Count > 0)
            {
                ichRows.AddRange(this.newRowsICH(ichMetaData.SubstanceMDList, listMetadataName));
            }

            if (ichMetaData.ProductMDList != null && ichMetaData.ProductMDList.Count > 0)
            {
                ichRows.AddRange(this.newRowsICH(ichMetaData.ProductMDList, listMetadataName));
            }

            if (ichMetaData.AppendixMDList != null && ichMetaData.AppendixMDList.Count > 0)
            {
                ichRows.AddRange(this.newRowsICH(ichMetaData.AppendixMDList, listMetadataName));
            }

            if (ichMetaData.IndicationMDList != null && ichMetaData.IndicationMDList.Count > 0)
            {
                ichRows.AddRange(this.newRowsICH(ichMetaData.IndicationMDList, listMetadataName));
            }

            if (ichMetaData.NovelExcipientMDList != null && ichMetaData.NovelExcipientMDList.Count > 0)
            {
                ichRows.AddRange(this.newRowsICH(ichMetaData.NovelExcipientMDList, listMetadataName));
            }

            if (ichRows.Count > 0)
            {
                ichRows.Insert(0, new ReportMetadataModel() { MetadataType = "ICH Metadata", Application = "", SequenceNumber = "", MetadataName = "", MetadataValue = "" });
            }

            return ichRows;
        }
        /// <summary>
        /// Builds regional metadata rows. For every localized value of the region's envelope in the
        /// given language, only the metadata entry carrying that value is kept under its name, and
        /// other entries with the same name are dropped. The result is sorted by name and limited
        /// to names that have a display name.
        /// </summary>
        private List<ReportMetadataModel> GetRegionalMetaExport(IRegion region, string lang, Dictionary<string, string> listMetadataName)
        {
            List<ReportMetadataModel> listRegionalInforMation = new List<ReportMetadataModel>();
            // No region, or a region without metadata, gives an empty list with no "Regional
            // Metadata" heading.
            if (region == null || !region.Metadatas.Any())
            {
                return listRegionalInforMation;
            }
            List<EctdMetadata> _Metadatas = new List<EctdMetadata>();
            _Metadatas.AddRange(region.Metadatas);
            // The envelope is the first property whose name contains "envelop", ignoring case. Its
            // properties are visited in name order, so the last matching value wins when two
            // values point at entries with the same name.
            if (region.GetType().GetProperties().Where(x => x.Name.ToLower().Contains("envelop")).FirstOrDefault() != null)
            {
                string propname = region.GetType().GetProperties().Where(x => x.Name.ToLower().Contains("envelop")).FirstOrDefault().Name;
                var envelop = region.GetType().GetProperty(propname).GetValue(region, null);
                foreach (PropertyInfo groupitem in envelop.GetType().GetProperties().OrderBy(o => o.Name))
                {
                    string metaName = string.Empty;
                    try
                    {
                        metaName = groupitem.Name;
                        var val = groupitem.GetValue(envelop, null);
                        if (val != null && val is Dictionary<string, string> && (val as Dictionary<string, string>).ContainsKey(lang))
                        {
                            string value = (val as Dictionary<string, string>)[lang];
                            EctdMetadata preMetaObj = _Metadatas.Where(x => x.Value == value).FirstOrDefault();
                            if (_Metadatas != null)
                            {
                                // Removes every entry with the matched entry's name and then
                                // re-adds the matched one. This leaves exactly one entry per name,
                                // placed at the end until the later sort by name.
                                _Metadatas.RemoveAll(x => x.Name == preMetaObj.Name);
                                _Metadatas.Add(preMetaObj);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one envelope property is logged and the loop moves on, so
                        // one bad property does not stop the regional export.
                        _log.Error(ex);
                    }

                }

            }
            foreach (EctdMetadata meta in _Metadatas.OrderBy(x => x.Name))
            {
                // Only names with a display name are exported. If the display-name lookup failed
                // and returned an empty dictionary, no regional rows are produced at all.
                if (listMetadataName.ContainsKey(meta.Name))
                {
                    var Name = meta.Name;
                    if (region.RegionName == "AU" && meta.Name == "product-name")  // Australia: Trade Name is shown for the product name
                    {
                        if (region.DTDVersion == "3.1" || region.DTDVersion == "3.2")
                        {
                            Name = "Trade Name";
                        }
                    }
                    listRegionalInforMation.Add(
                     new ReportMetadataModel()
                     {
                         MetadataType = "",
                         Application = "",
                         SequenceNumber = "",
                         MetadataName = listMetadataName.ContainsKey(Name) ? listMetadataName[Name] : Name,
                         MetadataValue = meta.Value
                     });
                }
            }

            if (listRegionalInforMation.Count > 0)
            {
                listRegionalInforMation.Insert(0, new ReportMetadataModel() { MetadataType = "Regional Metadata", Application = "", SequenceNumber = "", MetadataName = "", MetadataValue = "" });
            }

            return listRegionalInforMation;
        }
        /// <summary>
        /// Returns one row list per submission: an application row, a sequence row, then regional
        /// rows and ICH rows. The writers pick a list by finding a row whose SequenceNumber equals
        /// the target sequence, and only the second row carries it.
        /// </summary>
        private List<List<ReportMetadataModel>> ReportSourceMetadata(ExportAllSequenceRequest exportRequest, EctdApplication ectdApp)
        {
            List<List<ReportMetadataModel>> reportSourceMetadata = new List<List<ReportMetadataModel>>();

            // The display names are loaded on first use and cached on the instance, so later calls
            // skip the database.
            if (ListMetadataDisplayName == null)
            {
                ListMetadataDisplayName = GetMetadataDisplayNames();
            }
            List<string> sectionNumber = new List<string>();
            string lang = exportRequest.Langcode;
            sectionNumber.AddRange(exportRequest.SequenceNumber.Split(',').OrderBy(o => o).ToList());

            var dossierKey = exportRequest.DossierKey;
            // Except for in-progress exports, the passed dossier is replaced by a fresh checked-in
            // read of the requested sequences. Inside this branch the state is never "Inprogress",
            // so the reading mode is always CheckedIn. In-progress exports use the checked-out
            // dossier passed by the caller.
            if (exportRequest.State != "Inprogress")
            {
                var nextSeq = -1;
                int nextLeaf = 0;
                var readingMode = exportRequest.State == "Inprogress" ? ReadModeType.CheckedOut : ReadModeType.CheckedIn;
                ectdApp = _dossierManager.GetDossierByPaging(exportRequest.DossierKey, exportRequest.DossierType, EctdProcessMode.DocTOC, out string strTempToken, ref nextSeq, ref nextLeaf,
                    "", exportRequest.SequenceNumber, "", ModuleType.All, readingMode, exportRequest.TreeView);
            }

            if (ectdApp != null)
            {
                if (ectdApp.Submissions?.Count > 0)
                {
                    var splitSeqNo = exportRequest.SequenceNumber.Split(",");
                    foreach (var key in ectdApp.Submissions.Keys)
                    {
                        Submission submission = ectdApp.Submissions[key];

                        if (submission != null)
                        {
                            List<ReportMetadataModel> listSubmissionMetadata = new List<ReportMetadataModel>();

                            listSubmissionMetadata.Add(new ReportMetadataModel() { MetadataType = "", Application = ectdApp.Name, SequenceNumber = "", MetadataName = "", MetadataValue = "" });
                            // This row alone carries the sequence number. The CSV, Excel, PDF and
                            // HTML metadata writers match on it to select the whole list.
                            listSubmissionMetadata.Add(new ReportMetadataModel() { MetadataType = "", Application = "", SequenceNumber = submission.SequenceNumber, MetadataName = "", MetadataValue = "" });

                            List<ReportMetadataModel> regionalInfoMetadata = GetRegionalMetaExport(ectdApp.Submissions[key].RegionInformation, lang, ListMetadataDisplayName);
                            listSubmissionMetadata.AddRange(regionalInfoMetadata);
                            List<ReportMetadataModel> ichMetadata = GetICHMetaExport(ectdApp.Submissions[key].IchMetaData, lang, ListMetadataDisplayName);
                            listSubmissionMetadata.AddRange(ichMetadata);
                            reportSourceMetadata.Add(listSubmissionMetadata);
                        }
                    }
                }
            }
            return reportSourceMetadata;
        }
        #endregion


        /// <summary>
        /// Maps a section description to a module flag by its first character: "1" to M1 through
        /// "5" to M5. For example, "2.3 Quality" is checked against M2. Anything else, including an
        /// empty description, is readable.
        /// </summary>
        private bool CanReadSection(Submission submission, string section)
        {
            if (section.StartsWith("1"))
            {
                return submission.ModulePrivilege.M1;
            }
            else if (section.StartsWith("2"))
            {
                return submission.ModulePrivilege.M2;
            }
            else if (section.StartsWith("3"))
            {
                return submission.ModulePrivilege.M3;
            }
            else if (section.StartsWith("4"))
            {
                return submission.ModulePrivilege.M4;
            }
            else if (section.StartsWith("5"))
            {
                return submission.ModulePrivilege.M5;
            }

            return true;
        }
        /// <summary>
        /// Builds a readable path from a section key. Every cumulative prefix of the key (joined
        /// with "/" for eCTD, otherwise with ".") is looked up in the title dictionary. The first
        /// description is used, or the one matching the language code, with newlines and HTML tags
        /// removed. A prefix with no entry stays as the raw prefix.
        /// </summary>
        private string GetSectionDescription(string titlekey, Dictionary<string, List<DescriptionTitle>> titleDict, string dossierType, string lang = "")
        {
            string title = "";
            string[] keys = titlekey.Split("/");

            for (int i = 0; i < keys.Length; i++)
            {
                // Example for eCTD key "m2/23": the prefixes are "m2" and "m2/23". For other
                // dossier types the same key gives "m2" and "m2.23", so their dictionaries are
                // keyed with dots.
                string currentKey = (dossierType == "eCTD") ? string.Join("/", keys.Take(i + 1)) : string.Join(".", keys.Take(i + 1));
                string desTitle = string.Empty;
                if (titleDict.ContainsKey(currentKey))
                {
                    var lstDesc = titleDict[currentKey];
                    // If a key exists but has no description in the requested language, the
                    // segment becomes empty, and the path then shows two adjacent slashes there.
                    desTitle = (string.IsNullOrEmpty(lang) ? lstDesc.FirstOrDefault()?.Description : lstDesc.FirstOrDefault(x => x.Code == lang)?.Description)?.Replace("\n", "") ?? string.Empty;
                    desTitle = Regex.Replace(desTitle, "<.*?>", String.Empty).Replace(@"/", "&47;").Trim();
                    // Removing special char &nbsp from PDF/HTML.
                }
                // The double-space replacement is a single pass. Four spaces become two, and three
                // become two.
                title += "/" + (titleDict.ContainsKey(currentKey) ? desTitle.Replace("  ", " ").Replace("&nbsp", " ") : currentKey);
            }

            return title.Trim('/');
        }

        /// <summary>
        /// If loading fails, the error is logged and an empty dictionary is returned. ICH rows then
        /// show raw keys, and regional rows are dropped because they require a display name.
        /// </summary>
        public Dictionary<string, string> GetMetadataDisplayNames()
        {
            try
            {
                return _dbAccess.GetMetadataList();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of Attribute name list", ex);
                return new Dictionary<string, string>();
            }
        }

        #region Export

        /// <summary>
        /// Groups rows by sequence in the order of the request's comma-separated sequence list,
        /// exports them, then writes an audit entry. Rows whose sequence is not in the list are
        /// dropped, and a sequence listed twice makes Dictionary.Add throw. The module argument is
        /// only used for the re-read in section mode.
        /// </summary>
        public async Task<FileNameInfo> ExportAllSequenceTOC(ExportAllSequenceRequest request, bool exportBySection = false, string section = null, ModuleType module = ModuleType.M1)
        {

            ExpandTOCModel expandTOCModel = new ExpandTOCModel();

            var dossier = this._dossierManager.GetDossierEntityByKey(request.DossierKey);
            var groupsBySequences = new List<List<ExportDossierTOCModel>>();

            var sequenceNums = request.SequenceNumber.Split(',');
            var dictionaryBySequences = new Dictionary<string, List<ExportDossierTOCModel>>();
            foreach (var sequenceNum in sequenceNums)
            {
                dictionaryBySequences.Add(sequenceNum, new List<ExportDossierTOCModel>());

            }

            foreach (var data in request.ExportReportData)
            {
                if (dictionaryBySequences.ContainsKey(data.Sequence))
                {
                    dictionaryBySequences[data.Sequence].Add(data);
                }

            }
            groupsBySequences.AddRange(dictionaryBySequences.Values);
            // In section mode ExportToFormat ignores these groups and exports the request's full
            // row list as a single group.
            var fileNameInfo = ExportToFormat(groupsBySequences, request.ExportReportData, request.ExportType, request, exportBySection);
            if (!exportBySection)
            {
                var auditTrailModel = new AuditTrailEntity()
                {
                    ActionType = VELTATIA.TRS.Viewer.Entity.ActionType.ViewerEvent,
                    AuditDateTime = DateTime.Now,
                    Description = "export-dossier-allSeqs",
                    ObjectType = ObjectType.ExportDossierAttribute,
                    UserName = CurrentUser.FullName,
                    Parameters = string.Join("[_Spt_]", request.DossierName, dossier.RepositoryOrConnectionName, request.IsExportMetadata ? "included" : "excluded")
                };

                AuditTrailBusiness.Add(auditTrailModel);
            }
            else
            {
                var dossierKey = request.DossierKey;
                string SubmisisonNumber = string.Empty;
                // In section mode the dossier is read again only to name the exported section in
                // the audit entry. This read starts from page 0 for the paged views and from -1
                // for Single.
                int nextPage = request.TreeView == "Single" ? -1 : 0;
                int nextLeaf = 0;

                var nodeContentMapping = new NodeContentDictionary();
                var readingMode = ReadModeType.CheckedIn;
                var selectedSeq = request.TreeView == "Single" ? request.SequenceNumber : "";

                var ectdApp = _dossierManager.GetDossierByPaging(
                     request.DossierKey, request.DossierType, EctdProcessMode.DocTOC, out SubmisisonNumber,
                     ref nextPage, ref nextLeaf, "", selectedSeq, "", module, readingMode, request.TreeView);
                // The audit title falls back to the raw section key. The first submission that has
                // the key and a non-empty description supplies a readable title with real slashes.
                var title = section;
                var viewMode = string.Empty;

                if (request.TreeView == "CummulateTreeView")
                {
                    viewMode = "Cumulative";
                }
                else if (request.TreeView == "Single")
                {
                    viewMode = "Single";
                }
                else if (request.TreeView == "CurrentView")
                {
                    viewMode = "Current";
                }
                List<Submission> summaries;
                if (request.TreeView != "Single")
                {
                    summaries = ectdApp.Submissions.Values.ToList();
                }
                else
                {
                    summaries = new List<Submission>();
                    // Single view indexes the loaded submissions by the requested sequence
                    // directly, so that sequence must be present in this read.
                    summaries.Add(ectdApp.Submissions[request.SequenceNumber]);
                }
                foreach (var sum in summaries)
                {
                    var sequenceNumber = sum.SequenceNumber;
                    if (sum.TreeNodeTitleIdList.ContainsKey(section))
                    {
                        var titleDes = GetSectionDescription(section, sum.TreeNodeTitleIdList, ectdApp.DossierType, request.Langcode).Replace("&47;", "/");
                        if (!string.IsNullOrEmpty(titleDes))
                        {
                            title = titleDes;
                            break;
                        }
                    }


                }
                // Audit parameters in order: section title, dossier name, repository or connection
                // name, view mode, and the last sequence in the comma list.
                var exportParameters = new string[] { title, dossier.Name, dossier.RepositoryOrConnectionName,  viewMode,  request.SequenceNumber.Split(',', StringSplitOptions.None).LastOrDefault() };

                var auditTrailModel = new AuditTrailEntity()
                {
                    ActionType = VELTATIA.TRS.Viewer.Entity.ActionType.ViewerEvent,
                    AuditDateTime = DateTime.Now,
                    Description = "export-section",
                    ObjectType = ObjectType.ExportDossierAttribute,
                    UserName = CurrentUser.FullName,
                    Parameters = string.Join("[_Spt_]", exportParameters)
                };

                AuditTrailBusiness.Add(auditTrailModel);
            }

            return await Task.FromResult(fileNameInfo);
        }

        /// <summary>
        /// Writes one export page. A NextTOCSeq of 0 starts a new session with a new GUID, a folder
        /// of that name and a matching zip path. A later call passes the same SessionId and
        /// NextTOCSeq to continue in that folder. Each call writes up to 100 sequence groups (or
        /// the one section group) and returns the paths it wrote, the session id and the next
        /// offset.
        /// </summary>
        private FileNameInfo ExportToFormat(List<List<ExportDossierTOCModel>> listBySequences, List<ExportDossierTOCModel> listBySection, string format, ExportAllSequenceRequest exportRequest, bool exportBySection = false)
        {
            List<string> sumfilePath = new List<string>();
            string tempPath = "";
            string zipPath = "";
            string sessionId = "";
            string commonFilesFolder = GetServiceHelper.Value.LoginService.CommonSessionFolder;
            
            if (exportRequest.NextTOCSeq == 0)
            {
                sessionId = System.Guid.NewGuid().ToString();

                string zipFileName = sessionId + ".zip";
                zipPath = Path.Combine(commonFilesFolder, zipFileName);
                tempPath = Path.Combine(commonFilesFolder, sessionId);
            }
            else
            {
                sessionId = exportRequest.SessionId;
                tempPath = Path.Combine(commonFilesFolder, sessionId);
                zipPath = tempPath + ".zip";
            }

            // Both the temporary folder and the zip path must resolve inside the common session
            // folder. A session id that points elsewhere throws before any directory is created.
            PathWithin(commonFilesFolder, tempPath);
            PathWithin(commonFilesFolder, zipPath);
            System.IO.Directory.CreateDirectory(tempPath);

            //Calculator pagings
            int skip = exportRequest.NextTOCSeq;
            int take = 100;

            int totalGroup = (listBySequences.Count + take - 1) / take;
            // Worked paging with 250 groups: totalGroup is 3. Offset 0 gives Ceiling(-0.01) = 0,
            // so page 0. Offset 100 gives page 1 and offset 200 gives page 2, covering groups
            // 200–249. Each call returns offset + 100 until the last page, where NextTOCSeq
            // becomes 0.
            int currentPage = (int)(Math.Ceiling((double)(skip - 1) / take));

            List<List<ExportDossierTOCModel>> groupExports = new List<List<ExportDossierTOCModel>>();
            if (!exportBySection)
            {
                groupExports = listBySequences.Skip(currentPage * take).Take(take).ToList();
            }
            else
            {
                groupExports.Add(listBySection);
            }

            // These sequence numbers are only used for the checked-out read below. Outside an
            // all-sequences export, the request's sequence string is passed as one entry, even if
            // it holds commas.
            var sequenceNumbers = groupExports.SelectMany(x => x.Select(y => y.Sequence)).Distinct().ToArray();

            if (!exportRequest.IsExportAllSeqs)
            {
                sequenceNumbers = new string[] { exportRequest.SequenceNumber };
            }

            EctdApplication currentDossier = null;
            // An in-progress dossier is read once per call in checked-out mode and reused for
            // every group's metadata. Other states leave it null, and ReportSourceMetadata reads
            // the checked-in dossier itself.
            if (exportRequest.State == "Inprogress")
            {
                currentDossier = _dossierManager.GetFullEctdDossier(exportRequest.DossierKey, EctdProcessMode.Checkout, exportRequest.DossierType, "", sequenceNumbers, "", null, ReadModeType.None);
            }
            foreach (var group in groupExports)
            {

                // A sequence with no rows produces no file.
                if (group.Count > 0)
                {
                    string sumfileName = "";

                    // The file is named after the first row's sequence. Section exports leave the
                    // sequence out of the name because their single group can span several
                    // sequences.
                    var sequenceNumber = group.Select(x => x.Sequence).FirstOrDefault();

                    sumfileName = ExportFileName(
                        exportRequest.DossierName,
                        "",
                        exportBySection ? "" : sequenceNumber);



                    switch (format)
                    {

                        case "csv":
                            string tocFilePath = PathWithin(tempPath, Path.Combine(tempPath, $"{sumfileName}.csv"));
                            ExportToCSVFile(group, tocFilePath);
                            sumfilePath.Add(tocFilePath);

                            if (exportRequest.IsExportMetadata)
                            {
                                var metaDataFileName = ExportMetadataFileName(exportRequest.DossierName, sequenceNumber) + ".csv";
                                string metaFilePath = PathWithin(tempPath, Path.Combine(tempPath, metaDataFileName));
                                // Metadata is rebuilt for every group, and for non-in-progress
                                // exports that means another dossier read per group. Only the list
                                // for this group's sequence is written.
                                exportRequest.ReportSourceMetadata = ReportSourceMetadata(exportRequest, currentDossier);
                                ExportMetadataCSV(exportRequest, metaFilePath, sequenceNumber);
                                sumfilePath.Add(metaFilePath);
                            }
                            break;

                        case "excel":
                            string tocExcelFilePath = PathWithin(tempPath, Path.Combine(tempPath, $"{sumfileName}.xlsx"));
                            ExportToExcelFile(group, tocExcelFilePath);
                            sumfilePath.Add(tocExcelFilePath);

                            if (exportRequest.IsExportMetadata)
                            {

                                exportRequest.ReportSourceMetadata = ReportSourceMetadata(exportRequest, currentDossier);
                                var metaDataFileName = ExportMetadataFileName(exportRequest.DossierName, sequenceNumber) + ".xlsx";
                                string metaExcelFilePath = PathWithin(tempPath, Path.Combine(tempPath, metaDataFileName));
                                ExportMetadataExcel(exportRequest, metaExcelFilePath, sequenceNumber);
                                sumfilePath.Add(metaExcelFilePath);
                            }
                            break;

                        case "pdf":
                            string tocPDFFilePath = Path.Combine(tempPath, $"{sumfileName}.pdf");
                            // Path.Combine returns its second argument when that argument is
                            // already rooted, so this yields the same path, now checked against
                            // the folder.
                            tocPDFFilePath = PathWithin(tempPath, Path.Combine(tempPath, tocPDFFilePath));
                            ExportToPDFFile(group, tocPDFFilePath, exportRequest.Region);
                            sumfilePath.Add(tocPDFFilePath);

                            if (exportRequest.IsExportMetadata)
                            {
                                var metaDataFileName = ExportMetadataFileName(exportRequest.DossierName, sequenceNumber) + ".pdf";
                                string metaPDFFilePath = PathWithin(tempPath, Path.Combine(tempPath, metaDataFileName));
                                exportRequest.ReportSourceMetadata = ReportSourceMetadata(exportRequest, currentDossier);
                                ExportMetadataToPDF(exportRequest, metaPDFFilePath, sequenceNumber);
                                sumfilePath.Add(metaPDFFilePath);
                            }
                            break;
                        case "html":
                            // HTML puts the metadata inside the same page as the tree instead of
                            // writing a separate metadata file.
                            var htmlString = BuildHTMLString(group, exportRequest, sequenceNumber, exportBySection);

                            var tocHTMLFilePath = PathWithin(tempPath, Path.Combine(tempPath, $"{sumfileName}.html"));
                            ExportToHTMLFile(htmlString, tocHTMLFilePath);
                            sumfilePath.Add(tocHTMLFilePath);

                            break;
                    }
                }
            }

            var nextTOC = (currentPage + 1) < totalGroup;

            // The folder is zipped, and then deleted, only after the last page of an all-sequences
            // export. Section and single exports leave their files in the session folder and
            // return their paths.
            if (!nextTOC && exportRequest.IsExportAllSeqs)
            {
                ZipFile.CreateFromDirectory(tempPath, zipPath);
                Directory.Delete(tempPath, true);
            }

            return new FileNameInfo()
            {
                SessionId = sessionId,
                FileNames = sumfilePath,
                NextTOCSeq = nextTOC ? (skip + take) : 0,
                IsNextSeq = exportBySection ? false : nextTOC,
            };
        }

        /// <summary>
        /// Builds an HTML page from the rows. Each row is placed in a tree along sequence, element
        /// path segments and file name (section mode leaves out the sequence), and the tree is
        /// rendered as indented divs, optionally preceded by that sequence's metadata.
        /// </summary>
        private string BuildHTMLString(List<ExportDossierTOCModel> list, ExportAllSequenceRequest exportRequest, string sequenceNumber, bool exportBySection = false)
        {
            string summaryBuildHtml = string.Empty;
            string summaryMetaBuildHtml = string.Empty;
            List<TreeNode> rootNodes = new List<TreeNode>();

            TreeNode root = new TreeNode() { children = rootNodes };

            var sequenceNumbers = list.Select(x => x.Sequence).ToArray();

            if (!exportRequest.IsExportAllSeqs)
            {
                sequenceNumbers = new string[] { exportRequest.SequenceNumber };
            }

            EctdApplication currentDossier = null;
            if (exportRequest.State == "Inprogress")
            {
                currentDossier = _dossierManager.GetFullEctdDossier(exportRequest.DossierKey, EctdProcessMode.Checkout, exportRequest.DossierType, "", sequenceNumbers, "", null, ReadModeType.None);
            }

            foreach (var item in list)
            {
                var fullTreeNodePath = $"{item.Sequence}/{item.ElementName}/{item.FileName}";
                if (exportBySection )
                {
                    fullTreeNodePath = $"{item.ElementName}/{item.FileName}";
                }
                

                // Titles containing a slash must stay one node. Example: TreeFullPath "A/B&47;C"
                // and ElementName "A/B/C" turn "0001/A/B/C/f.pdf" into "0001/A/B&47;C/f.pdf",
                // which then splits into "0001", "A", "B/C" and the file. Replacements run in
                // descending string order.
                var filteredData = item.TreeFullPath.Split('/').Where(i => i.Contains(@"&47;")).OrderByDescending(i => i);

                foreach (var src in filteredData)
                {
                    var dest = src.Replace(@"&47;", "/").Trim();
                    fullTreeNodePath = fullTreeNodePath.Replace(dest, src.Trim());
                }

                var nodes = fullTreeNodePath.Split('/');
                var current = root;
                for (int i = 0; i < nodes.Length; i++)
                {
                    var nodeName = nodes[i].Replace(@"&47;", "/");
                    // Rows that share a path prefix reuse the same folder nodes. The last segment
                    // becomes a leaf named by the file title.
                    var childNode = current.children.FirstOrDefault(n => n.name == nodeName);

                    if (childNode == null)
                    {
                        bool isLeaf = i == nodes.Length - 1;
                        childNode = new TreeNode
                        {
                            name = isLeaf ? item.FileTitle : nodeName,
                            isLeaf = isLeaf,
                            fullTitle = isLeaf ? item.FileTitle : null,
                            ElementName = item.ElementName,
                            FileTitle = item.FileTitle,
                            FileName = item.FileName,
                            LifeCycleOperator = item.LifeCycleOperator,
                            XlinkHref = item.XlinkHref,
                            LeafId = item.LeafId
                        };
                        current.children.Add(childNode);
                    }

                    current = childNode;
                }
            }


           
            // The synthetic root is not rendered. Its children start at indent 0.
            summaryBuildHtml = TreeNodesToHtml(root.children, 0);

            if (exportRequest.IsExportMetadata)
            {
                exportRequest.ReportSourceMetadata = ReportSourceMetadata(exportRequest, currentDossier);
                summaryMetaBuildHtml = MetadataToHTML(exportRequest, 0, sequenceNumber);
            }

            var html = $@"
            <html>
                <head>
                    <title>{exportRequest.DossierName}</title>
                </head>
                <body style=""padding-left: 30px;"">
                    <div style=""font-weight: bold; font-size: 25px;""><p>Application: {exportRequest.DossierName}</p></div>
                    {summaryMetaBuildHtml}
                    {summaryBuildHtml}
                </body>
            </html>";

            return html;
        }
        /// <summary>
        /// Renders the metadata lists of one sequence. The lists are chosen by the row carrying
        /// that sequence number. Each row's populated fields pick its style: the sequence in bold,
        /// the type indented 2em, a name without a value as a 3em heading, a name with a value as a
        /// 3em line, and a value alone (ICH bracket rows) at 5em. Application rows are not
        /// rendered.
        /// </summary>
        public string MetadataToHTML(ExportAllSequenceRequest metadatas, int startIndent, string sequenceNumber)
        {
            StringBuilder htmlBuilder = new StringBuilder();
            List<ReportMetadataModel> listMetadata = new List<ReportMetadataModel>();
            foreach (var item in metadatas.ReportSourceMetadata)
            {
                foreach (var i in item)
                {
                    if (i.SequenceNumber == sequenceNumber)
                    {
                        listMetadata.AddRange(item);
                    }
                }
            }
            
            foreach (var item in listMetadata)
            {
                if (!string.IsNullOrEmpty(item.SequenceNumber))
                {
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent}em;font-weight: bold;\"><p>{item.SequenceNumber}</p></div>");
                }

                if (!string.IsNullOrEmpty(item.MetadataType))
                {
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent + 2}em;font-weight: bold;\"><p>{item.MetadataType}</p></div>");
                }

                if (!string.IsNullOrEmpty(item.MetadataName) && string.IsNullOrEmpty(item.MetadataValue))
                {
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent + 3}em;font-weight: bold;\"><p>{item.MetadataName}</p></div>");
                }

                if (!string.IsNullOrEmpty(item.MetadataName) && !string.IsNullOrEmpty(item.MetadataValue))
                {
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent + 3}em;font-weight: normal;\"><span>{ item.MetadataName}: { item.MetadataValue}</span></div>");
                }

                if (string.IsNullOrEmpty(item.MetadataName) && string.IsNullOrEmpty(item.MetadataType) && !string.IsNullOrEmpty(item.MetadataValue))
                {
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent + 5}em;font-weight: normal;\"><p>{item.MetadataValue}</p></div>");
                }
            }

            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Renders nodes recursively, adding 2em of indent per level. A folder whose name equals
        /// its Sequence is shown in bold as "Sequence: …", and at top level it is followed by an
        /// "Outline Tree" heading. Leaves show their title, then the href in escaped angle brackets
        /// except on delete leaves, then the operator in parentheses.
        /// </summary>
        public string TreeNodesToHtml(List<TreeNode> treeNodes, int startIndent)
        {
            StringBuilder htmlBuilder = new StringBuilder();
            foreach (var node in treeNodes)
            {
                if (node.isLeaf && node.LifeCycleOperator == "delete")
                {
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent}em;color:#0000EE\"><p>{WebUtility.HtmlEncode(node.fullTitle)} ({WebUtility.HtmlEncode(node.LifeCycleOperator ?? node.LifeCycleOperator)})</p></div>");
                }
                else if (node.isLeaf)
                {
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent}em;color:#0000EE\"><p>{WebUtility.HtmlEncode(node.fullTitle)} {(node.XlinkHref != null ? "&lt" + WebUtility.HtmlEncode(node.XlinkHref) + "&gt " : "")}({WebUtility.HtmlEncode(node.LifeCycleOperator ?? node.LifeCycleOperator)})</p></div>");
                }
                else
                {
                    var encodedName = WebUtility.HtmlEncode(node.name);
                    htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent}em;font-weight:{(node.name != node.Sequence ? "normal" : "bold")};\"><p id=\"{encodedName}\">{(node.name != node.Sequence ? encodedName : "Sequence: " + node.Sequence)}</p></div>");

                    if (startIndent == 0 && node.name == node.Sequence)
                    {
                        htmlBuilder.AppendLine($"<div style=\"text-indent:{startIndent + 2}em;font-weight: bold;\"><p>Outline Tree</p></div>");
                    }

                    if (node.children != null && node.children.Count > 0)
                    {
                        htmlBuilder.Append(TreeNodesToHtml(node.children, startIndent + 2));
                    }
                }
            }
            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Writes the TOC rows as CSV in the header order. Text fields are escaped by StringHelper,
        /// while the operator is written as-is. The sequence is written as the formula
        /// =TEXT(n,"0000") so that a spreadsheet shows "0001" instead of 1. The file is overwritten
        /// as UTF-8.
        /// </summary>
        private void ExportToCSVFile(List<ExportDossierTOCModel> list, string filePath)
        {
            // export CSV
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            //Add header.
            sb.AppendLine(string.Join(",", _exportFileHeader));
            //Add data
            foreach (var item in list)
            {
                sb.AppendLine($"{StringHelper.EscapeCsvField(item.ElementName)},{StringHelper.EscapeCsvField(item.FileTitle)},{StringHelper.EscapeCsvField(item.FileName)},\"=TEXT({ item.Sequence},\"\"0000\"\")\",{ item.LifeCycleOperator}");
            }

            using (var fs = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                fs.Write(sb.ToString());
            }
        }

        /// <summary>
        /// Writes the selected sequence's metadata rows as CSV. An empty sequence cell stays blank,
        /// and a non-empty one gets the same four-digit TEXT formula as the TOC CSV.
        /// </summary>
        private void ExportMetadataCSV(ExportAllSequenceRequest request, string fileName, string sequenceNumber)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            List<ReportMetadataModel> listMetadata = new List<ReportMetadataModel>();
            //Add header.
            PropertyInfo[] properties = typeof(ReportMetadataModel).GetProperties();

            sb.AppendLine(string.Join(",", this._exportMetadataHeader.Select(p => p)));
            //Add data
            foreach (var item in request.ReportSourceMetadata)
            {
                foreach (var i in item)
                {
                    if (i.SequenceNumber == sequenceNumber)
                    {
                        listMetadata.AddRange(item);
                    }
                }
            }
            
            foreach (var item in listMetadata)
            {
                var seq = string.IsNullOrEmpty(item.SequenceNumber) ? item.SequenceNumber : "\"=TEXT(" + item.SequenceNumber + ",\"\"0000\"\")\"" ;

                sb.AppendLine($"{StringHelper.EscapeCsvField(item.Application)},{seq},{StringHelper.EscapeCsvField(item.MetadataType)},{StringHelper.EscapeCsvField(item.MetadataName)},{StringHelper.EscapeCsvField(item.MetadataValue)}");
            }

            using (var fs = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                fs.Write(sb.ToString());
            }
        }



        /// <summary>
        /// Writes one worksheet with every cell stored as a string. Each data row takes the model's
        /// properties except XlinkHref, LeafId and TreeFullPath, in the order reflection returns
        /// them. The document is saved when the using block disposes it.
        /// </summary>
        private void ExportToExcelFile(List<ExportDossierTOCModel> list, string filePath)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook))
            {
                // Create WorkbookPart
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // Create a Sheets object
                Sheets sheets = workbookPart.Workbook.AppendChild<Sheets>(new Sheets());

                // Create WorksheetPart
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Worksheet worksheet = new Worksheet(new SheetData());
                worksheetPart.Worksheet = worksheet;

                // Add a Sheet element to the Sheets object
                Sheet sheet = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" };
                sheets.Append(sheet);

                // Add header row
                SheetData sheetData = worksheet.GetFirstChild<SheetData>();
                Row headerRow = new Row();
                //Exclude the content attribute from export header and content list.
                var props = typeof(ExportDossierTOCModel).GetProperties().Where(p => p.Name != "XlinkHref" && p.Name != "LeafId" && p.Name != "TreeFullPath");
                foreach (var headerCell in _exportFileHeader)
                {
                    headerRow.AppendChild(new Cell() { CellValue = new CellValue(headerCell), DataType = CellValues.String });
                }

                sheetData.AppendChild(headerRow);

                // Add data rows
                foreach (var item in list)
                {
                    Row dataRow = new Row();
                    //Exclude the content attribute from export header and content list.
                    foreach (var prop in props)
                    {
                        var cellValue = prop.GetValue(item)?.ToString() ?? string.Empty;
                        dataRow.AppendChild(new Cell() { CellValue = new CellValue(cellValue), DataType = CellValues.String });
                    }

                    sheetData.AppendChild(dataRow);
                }
            }
        }

        /// <summary>
        /// Same single-sheet layout as the TOC workbook. It writes every ReportMetadataModel
        /// property of the rows selected for the sequence, in reflection order, under the metadata
        /// header.
        /// </summary>
        private void ExportMetadataExcel(ExportAllSequenceRequest request, string filePath, string sequenceNumber)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook))
            {
                // Create WorkbookPart

                List<ReportMetadataModel> listMetadata = new List<ReportMetadataModel>();
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // Create a Sheets object
                Sheets sheets = workbookPart.Workbook.AppendChild<Sheets>(new Sheets());

                // Create WorksheetPart
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Worksheet worksheet = new Worksheet(new SheetData());
                worksheetPart.Worksheet = worksheet;

                // Add a Sheet element to the Sheets object
                Sheet sheet = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" };
                sheets.Append(sheet);

                // Add header row
                SheetData sheetData = worksheet.GetFirstChild<SheetData>();
                Row headerRow = new Row();

                PropertyInfo[] properties = typeof(ReportMetadataModel).GetProperties();

                foreach (var headerCell in _exportMetadataHeader)
                {
                    headerRow.AppendChild(new Cell() { CellValue = new CellValue(headerCell), DataType = CellValues.String });
                }

                sheetData.AppendChild(headerRow);

                foreach (var item in request.ReportSourceMetadata)
                {
                    foreach (var i in item)
                    {
                        if (i.SequenceNumber == sequenceNumber)
                        {
                            listMetadata.AddRange(item);
                        }
                    }



                }

                // Add data rows
                foreach (var item in listMetadata)
                {
                    Row dataRow = new Row();
                    foreach (var prop in properties)
                    {
                        var cellValue = prop.GetValue(item)?.ToString() ?? string.Empty;
                        dataRow.AppendChild(new Cell() { CellValue = new CellValue(cellValue), DataType = CellValues.String });
                    }

                    sheetData.AppendChild(dataRow);
                }
            }
        }



        /// <summary>
        /// Draws the rows as a table on A4 pages. The columns start at x = 40, 240, 310, 380 and
        /// 450, with widths 200 and then 70 each. A row is 30 points tall plus one font line height
        /// per extra wrapped line. The font resolver is installed globally the first time it is
        /// missing.
        /// </summary>
        public void ExportToPDFFile(List<ExportDossierTOCModel> list, string filePath, string region)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FontHelper();
            using (PdfDocument document = new PdfDocument())
            {
                PdfPage page = document.AddPage();
                page.Size = PageSize.A4;
                XGraphics gfx = XGraphics.FromPdfPage(page);
                XFont headerFont = new XFont("Tinos", 12, XFontStyleEx.Regular);
                XFont rowFont = new XFont("Tinos", 8, XFontStyleEx.Regular);
                if (RegionFontUnicode.Contains(region))
                {
                    headerFont = new XFont("Arial-UnicodeMS", 10, XFontStyleEx.Regular);
                    rowFont = new XFont("Arial-UnicodeMS", 9, XFontStyleEx.Regular);
                }
                double x = 40, y = 40, cellHeight = 30, cellWidth = 200;
                var elementWidth = cellWidth;
                var leftColWidth = 70;

                // Row height
                var rowHeight = rowFont.GetHeight();



                // Draw headers
                DrawCell(gfx, "Element Name", headerFont, x, y, elementWidth, cellHeight, true, false);
                DrawCell(gfx, "File Title", headerFont, x + elementWidth, y, leftColWidth, cellHeight, true, false);
                DrawCell(gfx, "File Name", headerFont, x + elementWidth + leftColWidth, y, leftColWidth, cellHeight, true, false);
                DrawCell(gfx, "Sequence", headerFont, x + elementWidth + 2 * leftColWidth, y, leftColWidth, cellHeight, true, false);
                DrawCell(gfx, "Life Cycle Operator", headerFont, x + elementWidth + 3 * leftColWidth, y, leftColWidth, cellHeight, true, false);
                y += cellHeight;







                // Draw rows
                foreach (var item in list)
                {
                    // Calculate row height
                    int maxRow = 0;
                    cellHeight = 30;
                    // Wrapping writes the wrapped text back into the row objects, so the caller's
                    // list holds the line breaks after this call.
                    item.ElementName = WrapText(gfx, item.ElementName, rowFont, elementWidth - (2 * PDF_MARGIN));
                    maxRow = item.ElementName.Count(r => r == '\n');

                    item.FileTitle = WrapText(gfx, item.FileTitle, rowFont, leftColWidth - (2 * PDF_MARGIN));
                    maxRow = Math.Max(item.FileTitle.Count(r => r == '\n'), maxRow);

                    item.FileName = WrapText(gfx, item.FileName, rowFont, leftColWidth - (2 * PDF_MARGIN));
                    maxRow = Math.Max(item.FileName.Count(r => r == '\n'), maxRow);

                    // Example: an element name wrapped to three lines has two line breaks, so the
                    // row height is 30 + 2 × rowHeight. The title and file name can only make it
                    // taller.
                    cellHeight +=  maxRow * rowHeight;


                    
                    // A row whose bottom would pass 800 points moves to the top of a new page.
                    // There its height is recomputed from a base of 20 instead of 30.
                    if (y + cellHeight > 800)
                    {
                        // Create a new page
                        gfx = XGraphics.FromPdfPage(document.AddPage());
                        x = 40;
                        y = 40;
                        cellHeight = 20 + maxRow * rowHeight;
                    }

                    // Draw cells with wrapped text
                    DrawCell(gfx, item.ElementName ?? string.Empty, rowFont, x, y, elementWidth, cellHeight, false, true);
                    DrawCell(gfx, item.FileTitle ?? string.Empty, rowFont, x + elementWidth, y, leftColWidth, cellHeight, false, true);
                    DrawCell(gfx, item.FileName ?? string.Empty, rowFont, x + elementWidth + leftColWidth, y, leftColWidth, cellHeight, false, true);
                    DrawCell(gfx, item.Sequence ?? string.Empty, rowFont, x + elementWidth + 2 * leftColWidth, y, leftColWidth, cellHeight, false, true);
                    DrawCell(gfx, item.LifeCycleOperator ?? string.Empty, rowFont, x + elementWidth + 3 * leftColWidth, y, leftColWidth, cellHeight, false, true);

                    y += cellHeight;
                }

                // Save the document
                document.Save(filePath);
            }
        }
        /// <summary>
        /// Greedy word wrap. Words split on spaces are added while the measured line stays within
        /// maxWidth. Otherwise the current line is flushed and the word starts a new one. A word
        /// wider than maxWidth is cut by WrapLongWord: all its chunks but the last are emitted as
        /// lines, and the last chunk continues as the current line.
        /// </summary>
        private string WrapText(XGraphics gfx, string text, XFont font, double maxWidth)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var words = new StringBuilder();
            var wrappedText = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string currentLine = "";

            foreach (var word in wrappedText)
            {
                string testLine = currentLine + (currentLine.Length > 0 ? " " : "") + word;
                if (gfx.MeasureString(testLine, font).Width > maxWidth)
                {
                    if (!string.IsNullOrEmpty(currentLine))
                    {
                        words.AppendLine(currentLine);
                    }
                    currentLine = word;

                    // If word is too long, break it
                    if (gfx.MeasureString(word, font).Width > maxWidth)
                    {
                        string finalWord = WrapLongWord(gfx, word, font, maxWidth);
                        string lineWithoutReturnLine = finalWord.Substring(0, finalWord.LastIndexOf("\r\n"));
                        words.AppendLine(lineWithoutReturnLine);
                        currentLine = finalWord.Substring(finalWord.LastIndexOf("\r\n") + 2);
                    }
                }
                else
                {
                    currentLine = testLine;
                }
            }

            if (!string.IsNullOrEmpty(currentLine))
            {
                words.Append(currentLine);
            }

            return words.ToString();
        }

        /// <summary>
        /// Cuts one word into chunks that each fit maxWidth. Starting at the current position, the
        /// chunk length grows until the measured width exceeds the limit, and the chunk then takes
        /// all but the last character measured. Example: if five characters fit and six do not, a
        /// five-character chunk is emitted. Trailing line breaks are removed.
        /// </summary>
        public string WrapLongWord(XGraphics gfx, string text, XFont font, double maxWidth)
        {
            var words = new StringBuilder();
            // long text
            int currentPosition = 0;
            while (currentPosition < text.Length)
            {
                // gradually go through each character to check it against the max width
                int lineLength = 1;
                for (; currentPosition + lineLength <= text.Length; lineLength++)
                {
                    string line = text.Substring(currentPosition, lineLength);
                    if (gfx.MeasureString(line, font).Width > maxWidth)
                    {
                        break;
                    }
                }

                words.AppendLine(text.Substring(currentPosition, lineLength - 1));
                currentPosition += (lineLength - 1);
            }

            return words.ToString().TrimEnd(new char[] { '\r', '\n' });
        }
        /// <summary>
        /// Draws the sequence's metadata rows as a five-column table. The columns start at x = 40,
        /// 150, 250, 350 and 450, with widths of 110 and then 100 each. Only the value column is
        /// wrapped. A row with no value is 30 points tall; otherwise it is 10 plus each wrapped
        /// line's height plus 1. Example: two lines of height h give 10 + 2(h + 1).
        /// </summary>
        public void ExportMetadataToPDF(ExportAllSequenceRequest request, string filePath, string sequenceNumber)
        {
            List<ReportMetadataModel> listMetadata = new List<ReportMetadataModel>();
            foreach (var item in request.ReportSourceMetadata)
            {
                foreach (var i in item)
                {
                    if (i.SequenceNumber == sequenceNumber)
                    {
                        listMetadata.AddRange(item);
                    }
                }
            }
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FontHelper();
            using (PdfDocument document = new PdfDocument())
            {
                PdfPage page = document.AddPage();
                page.Size = PageSize.A4;
                XGraphics gfx = XGraphics.FromPdfPage(page);
                XFont headerFont = new XFont("Tinos", 12, XFontStyleEx.Regular);
                XFont rowFont = new XFont("Tinos", 8, XFontStyleEx.Regular);
                if (RegionFontUnicode.Contains(request.Region))
                {
                    headerFont = new XFont("Arial-UnicodeMS", 10, XFontStyleEx.Regular);
                    rowFont = new XFont("Arial-UnicodeMS", 9, XFontStyleEx.Regular);
                }
                double x = 40, y = 40, cellHeight = 20, cellWidth = 110;
                double colWidth = 100;


                // Draw headers
                DrawCell(gfx, "Application", headerFont, x, y, cellWidth, cellHeight, true, false);
                DrawCell(gfx, "Sequence Number", headerFont, x + cellWidth, y, colWidth, cellHeight, true, false);
                DrawCell(gfx, "Metadata Type", headerFont, x + cellWidth + colWidth, y, colWidth, cellHeight, true, false);
                DrawCell(gfx, "Medadata Name", headerFont, x + cellWidth + 2 * colWidth, y, colWidth, cellHeight, true, false);
                DrawCell(gfx, "Metadata Value", headerFont, x + cellWidth + 3 * colWidth, y, colWidth, cellHeight, true, false);
                y += cellHeight;

                // Draw rows
                foreach (var item in listMetadata)
                {
                    // Calculate row height
                    int maxRow = 0;
                    cellHeight = 10;
                    item.MetadataValue = WrapText(gfx, item.MetadataValue, rowFont, colWidth - (2 * PDF_MARGIN));
                    maxRow = item.MetadataValue.Count(r => r == '\n');
                    if (string.IsNullOrEmpty(item.MetadataValue))
                    {
                        cellHeight = 30;
                    }
                    else
                    {
                        foreach (var item_meta in item.MetadataValue.Split('\n'))
                        {
                            cellHeight += (gfx.MeasureString(item_meta, rowFont).Height)+ 1;
                        }
                    }


                    if (y + cellHeight > 800)
                    {
                        // Create a new page
                        gfx = XGraphics.FromPdfPage(document.AddPage());
                        x = 40;
                        y = 40;
                        // On a new page the row height is recomputed as 20 plus 10 per extra line,
                        // instead of from measured line heights.
                        cellHeight = 20 + maxRow * 10;
                    }

                    // Draw cells with wrapped text
                    DrawCell(gfx, item.Application ?? string.Empty, rowFont, x, y, cellWidth, cellHeight, false, true);
                    DrawCell(gfx, item.SequenceNumber ?? string.Empty, rowFont, x + cellWidth, y, colWidth, cellHeight, false, true);
                    DrawCell(gfx, item.MetadataType ?? string.Empty, rowFont, x + cellWidth + colWidth, y, colWidth, cellHeight, false, true);
                    DrawCell(gfx, item.MetadataName ?? string.Empty, rowFont, x + cellWidth + 2 * colWidth, y, colWidth, cellHeight, false, true);
                    DrawCell(gfx, item.MetadataValue ?? string.Empty, rowFont, x + cellWidth + 3 * colWidth, y, colWidth, cellHeight, false, true);
                    y += cellHeight;
                }

                // Save the document
                document.Save(filePath);
            }
        }

        /// <summary>
        /// Both paths are resolved to full paths, and the target must start with the base folder
        /// plus a separator, ignoring case. Example: base "/data/common" accepts
        /// "/data/common/x.zip" but rejects "/data/common2/x" and the base folder itself. An empty
        /// base means the current directory. The path is returned unchanged.
        /// </summary>
        private static string PathWithin(string baseFolder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The export path is outside of its folder.");
            }
            return path;
        }

        /// <summary>
        /// Overwrites the file with the page text, encoded as UTF-8.
        /// </summary>
        private void ExportToHTMLFile(string HTMLItem, string filePath)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(HTMLItem);
            using (var fs = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                fs.Write(sb.ToString());
            }
        }

        /// <summary>
        /// Header cells get a light gray fill and data cells a white fill. Only data cells get the
        /// thin light-gray border. Text goes into the rectangle shrunk by the margin on every side,
        /// which is why wrap widths subtract twice the margin.
        /// </summary>
        private void DrawCell(XGraphics gfx, string text, XFont font, double x, double y, double width, double height, bool isHeader, bool drawBorder)
        {
            if (isHeader)
            {
                gfx.DrawRectangle(XBrushes.LightGray, new XRect(x, y, width, height));
            }
            else
            {
                gfx.DrawRectangle(XBrushes.White, new XRect(x, y, width, height));
            }
            if (drawBorder)
            {
                gfx.DrawRectangle(new XPen(XColors.LightGray, 0.5), new XRect(x, y, width, height));
            }

            DrawTextWrapped(gfx, text, font, new XRect(x + PDF_MARGIN, y + PDF_MARGIN, width - (2 * PDF_MARGIN), height - (2 * PDF_MARGIN)));
        }

        private static void DrawTextWrapped(XGraphics gfx, string text, XFont font, XRect rect)
        {
            var textFormatter = new XTextFormatter(gfx);
            textFormatter.Alignment = XParagraphAlignment.Left;
            // XTextFormatter places the text from the top-left corner and starts a new line at
            // every line break produced by WrapText.
            textFormatter.DrawString(text, font, XBrushes.Black, rect, XStringFormats.TopLeft);
        }
        #endregion

        /// <summary>
        /// Builds "FileReport_{dossier}_{sequence}_{module}{timestamp}" and leaves out the sequence
        /// part when it is empty. The module part uses the first run of digits, so "M3" gives
        /// "Module3_", and a module with no digits adds nothing. The dossier name goes in verbatim,
        /// and callers check the final path with PathWithin.
        /// </summary>
        public string ExportFileName(string dossierName, string module = "", string sequenceNumber = null)
        {
            DateTime curDate = DateTime.Now;

            string strDate = curDate.ToString(_format);
            string modName = "";
            if (!string.IsNullOrEmpty(module))
            {
                var matches = Regex.Matches(module, @"\d+");
                if (matches.Count > 0)
                    modName = "Module" + matches[0].Value + "_";
            }

            if (!string.IsNullOrEmpty(sequenceNumber))
                return $"FileReport_{dossierName}_{sequenceNumber}_{modName}{strDate}";
            return $"FileReport_{dossierName}_{modName}{strDate}";
        }

        /// <summary>
        /// Metadata files are named "Metadata_{dossier}_{sequence}_{timestamp}". The caller appends
        /// the extension that matches the format.
        /// </summary>
        public string ExportMetadataFileName(string dossierName, string sequenceNumber)
        {
            DateTime curDate = DateTime.Now;
            string strDate = curDate.ToString(_format);
            return $"Metadata_{dossierName}_{sequenceNumber}_{strDate}";
        }
    }
}
