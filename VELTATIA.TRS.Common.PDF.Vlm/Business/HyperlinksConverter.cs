/*
 * Turns every link annotation that a Hyperlink handler reports for one DMS document into an
 * LMHyperlinkInfo record, inserts each record into the database, and logs per-link failures plus
 * an inserted-of-total summary. ConvertHyperlinks first stores the app type, document, user and
 * counters in fields from the base class. BuildLMHyperlinkInfo and its two private helpers then
 * read that stored document, so ConvertHyperlinks must set it before any record is built.
 * BuildLMHyperlinkInfo copies the annotation's position and appearance, and the helpers add source
 * and destination details.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.eCTD.Core.Interface;
using System;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    public class HyperlinksConverter : BaseConverterBusiness
    {

        public void ConvertHyperlinks(DmsInfo dmsInfo, string user, int appType, Hyperlink hyperlinkBusiness)
        {
            // Any exception, including one thrown partway through the loop, is logged below and
            // not rethrown; links after the failing one are not converted and no summary is
            // logged.
            try
            {
                // The int appType is cast to ApplicationType, and the string that comes back is
                // stored as AppCategory on every record.
                _appType = VManager.GetAppTypeStringValue((Enums.ApplicationType)appType);
                _dmsInfo = dmsInfo;
                _user = user;
                // The counters restart at zero on each call, so the summary counts only this
                // document's links.
                _total = 0;
                _inserted = 0;
                var links = hyperlinkBusiness.GetAllLinkInfos(dmsInfo, true);
                foreach (var link in links)
                {
                    _total++;
                    var lmLinkInfo = BuildLMHyperlinkInfo(link);
                    lmLinkInfo.GroupName = dmsInfo.GroupName;
                    // Chained assignment gives Owner, Author and CurUser the same user.
                    lmLinkInfo.Owner = lmLinkInfo.Author = lmLinkInfo.CurUser = user;
                    lmLinkInfo.AppCategory = _appType;
                    // Every record gets status Created and action VCM_CONVERT, marking it as
                    // produced by conversion.
                    lmLinkInfo.Status = (int)Enums.VlmStatus.VlmStatusCreated;
                    lmLinkInfo.Action = (int)Enums.LinkHandlingType.VCM_CONVERT;
                    lmLinkInfo.HistoryDescription = DiffBuilder.GetLinkProcessScript(link, false, "Convert");
                    // The three out values are discarded; only the returned flag decides between
                    // logging an error and counting the insert.
                    if (!hyperlinkBusiness.InsertLinkInfoIntoDB(lmLinkInfo, out _, out _, out _))
                    {
                        // SourcePage is logged plus one, so a link stored with SourcePage 0 is
                        // reported as page 1.
                        EventLogger?.ProcessLog(null, AgentProcessType.DatabaseOperation, ErrorType.Error, null,
                            "Error.Automation.AutoBuildingSubmission.Hyperlink.Failed.2",
                            new[] { (lmLinkInfo.SourcePage + 1).ToString(), dmsInfo.ReferencePath });
                    }
                    else
                    {
                        _inserted++;
                    }
                }

                // No summary is logged for a document with no links; with 3 of 4 inserted, the
                // values 3 and 4 are logged together with the reference path.
                if (_total > 0)
                {
                    EventLogger?.ProcessLog(null, AgentProcessType.DatabaseOperation, ErrorType.Information, null,
                        "Information.Automation.AutoBuildingSubmission.Hyperlink.Converted.3",
                        new[] { _inserted.ToString(), _total.ToString(), dmsInfo.ReferencePath });
                }
            }
            catch (Exception e)
            {
                EventLogger?.ProcessLog(null, AgentProcessType.DatabaseOperation, ErrorType.Error, e,
                    "Error.Automation.AutoBuildingSubmission.Hyperlink.Exception.1",
                    new[] { dmsInfo.ReferencePath });
            }
        }

        /// <summary>
        /// To get Hyperlink info
        /// </summary>
        /// <param name="annoInfo"></param>
        public LMHyperlinkInfo BuildLMHyperlinkInfo(LinkAnnotInfo annoInfo)
        {
            // Deleted, ReadOnly and SharedLink start at 0 and Keyword starts empty, while the
            // annotation's two boolean flags become 1 or 0.
            var lmHyperlinkInfo = new LMHyperlinkInfo();

            lmHyperlinkInfo.Deleted = 0;
            lmHyperlinkInfo.Keyword = string.Empty;
            lmHyperlinkInfo.ReadOnly = 0;
            lmHyperlinkInfo.SharedLink = 0;
            lmHyperlinkInfo.IsMigrate = annoInfo.IsMigrate ? 1 : 0;
            lmHyperlinkInfo.IsReconciled = annoInfo.IsReconciled ? 1 : 0;
          
            lmHyperlinkInfo.LinkWord = annoInfo.LinkWord;
            lmHyperlinkInfo.LinkRect = annoInfo.AnnotRect;

            // Color, style, width and highlight all come from the annotation's appearance object.
            lmHyperlinkInfo.Color = annoInfo.AnnotAppearance.ColorValue;
            lmHyperlinkInfo.Style = annoInfo.AnnotAppearance.LineStyle;
            lmHyperlinkInfo.Width = annoInfo.AnnotAppearance.LineThickness;
            lmHyperlinkInfo.Highlight = annoInfo.AnnotAppearance.HighlightStyle;
            lmHyperlinkInfo.SourcePage = annoInfo.SourcePage;

            // Source fields come from the document stored by ConvertHyperlinks, not from the
            // annotation.
            UpdateSourceInfo(ref lmHyperlinkInfo);

            UpdateFromAction(ref lmHyperlinkInfo, annoInfo.ActionInfo);

            return lmHyperlinkInfo;
        }



        #region Private methods
        /// <summary>
        /// Update source information for pdfLinkInfo
        /// </summary>
        /// <param name="lmHyperlinkInfo"></param>
        private void UpdateSourceInfo(ref LMHyperlinkInfo lmHyperlinkInfo)
        {
            // SourceDoc is set even when no document is stored; in that case the submission key
            // and group name keep their default values.
            lmHyperlinkInfo.SourceDoc = SourceLMDmsDocument;
            if (_dmsInfo == null)
                return;
            lmHyperlinkInfo.SourceDocSubmissionKey = _dmsInfo.SubmissionKey;  
            lmHyperlinkInfo.SourceDocLinkGroupName = _dmsInfo.GroupName;
        }
        /// <summary>
        /// Update LMHyperlinkInfo from LinkActionInfo
        /// </summary>
        /// <param name="lmHyperlinkInfo"></param>
        /// <param name="actionInfo"></param>
        private void UpdateFromAction(ref LMHyperlinkInfo lmHyperlinkInfo, ActionInfo actionInfo)
        {
            //update action type
            lmHyperlinkInfo.ActionType = actionInfo.Action;

            //Update destination page type
            lmHyperlinkInfo.DestPageType = actionInfo.DestPageType;
            //Update destination page number
            lmHyperlinkInfo.DestPage = actionInfo.DestPage;
            lmHyperlinkInfo.DestFile = actionInfo.DestFile;
            lmHyperlinkInfo.NamedDest = actionInfo.NamedDestination;
            lmHyperlinkInfo.Magnification = actionInfo.ActionProperties.Magnification;
            lmHyperlinkInfo.OpenInWindow =actionInfo.ActionProperties.OpenWindowType;
            lmHyperlinkInfo.Zoom = actionInfo.Zoom;
            // The zoom rectangle is not copied directly but worked out from the action by a
            // base-class helper.
            lmHyperlinkInfo.ZoomRect = GetDestZoomRect(actionInfo);

            //destination Dms document information
            DmsInfo destinationDmsInfo = GetDestinationDmsInfo(_dmsInfo,actionInfo);
            // When no destination document is resolved, DestDoc keeps its default value.
            if (destinationDmsInfo != null)
            {
                lmHyperlinkInfo.DestDoc = LMDmsDocument.FromDmsInfo(destinationDmsInfo);
            }
        }

        #endregion
    }
}
