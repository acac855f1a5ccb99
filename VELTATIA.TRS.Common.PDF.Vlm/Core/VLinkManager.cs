/*
 * Looks up, compares and deletes hyperlink records for a document through helpers inherited from
 * VManager. GetLinkCount resolves the document, reads its link count from the database and writes
 * the document and its key back into the given link data. IsExistSameLink searches loaded link
 * records for one matching an annotation. DeleteLinkFromDB builds a marked-for-delete record and
 * hands its converted form to the database delete.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.Common.PDF.Vlm.Core
{
    /// <summary>
    /// 링크(내부,외부)를 관리하는 객체의 NP, VLM 차이를 구분하지 않기 위한 추상 클래스 입니다.
    /// </summary>
    public class VLinkManager : VManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long GetLinkCount(DmsInfo dmsInfo, string sCurUser, int linkType,
            HyperLinkInfoData linkInfo)
        {
            var retVal = 0L;
            var document = GetLMDmsDocument(dmsInfo);

            // GetLinkCountFromDB fills documentKey, which is then copied to linkInfo with dmsInfo
            // as SourceDoc, so callers get the count from the return value and the key from
            // linkInfo.
            long documentKey;
            retVal = GetLinkCountFromDB(document, dmsInfo.GroupName, sCurUser, linkType,
                out documentKey, null);

            linkInfo.SourceDoc = dmsInfo;
            linkInfo.DocumentKey = documentKey;

            return retVal;
        }

        public bool IsExistSameLink(LinkAnnotInfo linkInfo, HyperLinkInfoData[] linkInfoData, int countLinkInfo,
            out int matchedLinkKey)
        {
            matchedLinkKey = 0;

            // Only the first countLinkInfo entries are checked, so it must not exceed the array
            // length. The first entry that passes every test wins, and matchedLinkKey gets its
            // array index, not a hyperlink key; it stays 0 when nothing matches.
            for (var i = 0; i < countLinkInfo; i++)
            {
                if (linkInfo.SourcePage != linkInfoData[i].SourcePage)
                    continue;

                // Action으로 일치 여부를 확인한다
                if (!linkInfoData[i].IsSameAction(linkInfo.ActionInfo))
                    continue;

                // Stored rectangle edges go through FixedHelper.FixedToASFixed before being
                // compared with the annotation rectangle.
                var linkInfoDataTop = FixedHelper.FixedToASFixed(linkInfoData[i].LinkRect.Top);
                var linkInfoDataLeft = FixedHelper.FixedToASFixed(linkInfoData[i].LinkRect.Left);
                var linkInfoDataRight = FixedHelper.FixedToASFixed(linkInfoData[i].LinkRect.Right);
                var linkInfoDataBottom = FixedHelper.FixedToASFixed(linkInfoData[i].LinkRect.Bottom);

                // Each edge may differ by up to 80 either way: an annotation Top of 1000 matches a
                // stored Top of 1080 but not 1081.
                if (Math.Abs(linkInfo.AnnotRect.Top - linkInfoDataTop) > 80 ||
                    Math.Abs(linkInfo.AnnotRect.Left - linkInfoDataLeft) > 80 ||
                    Math.Abs(linkInfo.AnnotRect.Right - linkInfoDataRight) > 80 ||
                    Math.Abs(linkInfo.AnnotRect.Bottom - linkInfoDataBottom) > 80)
                    continue;

                if (linkInfo.AnnotAppearance.HighlightStyle != linkInfoData[i].Highlight ||
                    linkInfo.AnnotAppearance.LineStyle != linkInfoData[i].Style ||
                    linkInfo.AnnotAppearance.LineThickness != linkInfoData[i].Width)
                    continue;

                if (linkInfo.AnnotAppearance.ColorValue != linkInfoData[i].Color)
                    continue;

                matchedLinkKey = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Link 삭제 확정할 때 UpdateReconcileYN 호출.
        /// </summary>
        /// <param name="hyperLinkKey"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateLinkReconcileStatus(long hyperLinkKey, long status)
        {
            return UpdateLinkReconcileStatusInDB(hyperLinkKey, status);
        }

        /// <summary>
        /// 의도적으로 해당 Link를 삭제하는 것에 대한 DB처리.
        /// </summary>
        public Task<bool> DeleteLinkFromDB(DmsInfo sourceDocDmsInfo, long hyperLinkKey,
            bool submissionLink, string appType, string curUser)
        {
            var returnVal = false;
            try
            {
                // A null or empty appType returns false before any record is built or the database
                // is reached.
                if (string.IsNullOrEmpty(appType))
                {
                    return Task.FromResult(false);
                }

                var linkData = new HyperLinkInfoData();
                linkData.HyperlinkKey = hyperLinkKey;
                linkData.IsDeleted = true;
                linkData.HandlingType = (int)HistoryTypes.HistoryTypeDeleteBookmark;
                linkData.ChangedItem = -1;
                linkData.Author = curUser;
                linkData.Owner = linkData.Author;
                linkData.CurUser = curUser;
                var sDescription = string.Empty;
                sDescription = "Deleted by '" + curUser + "'";
                linkData.HistoryDescription = sDescription;
                linkData.Status = (int)StateFlag.StateFlagMarkedForDelete;
                linkData.AppType = appType;
                linkData.SourceDoc = sourceDocDmsInfo;

                // A submission link keeps its group name; any other link has it cleared before
                // GetLMHyperlinkInfo converts the record.
                if (submissionLink)
                {
                    linkData.SourceDoc.GroupName = sourceDocDmsInfo.GroupName;
                }
                else
                {
                    linkData.SourceDoc.GroupName = string.Empty;
                }

                var lmHyperlinkInfo = GetLMHyperlinkInfo(linkData);

                returnVal = DeleteLinkInfoFromDB(lmHyperlinkInfo);

            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as false. Every path returns an already
                // completed task, so the work runs synchronously on the caller's thread.
                Log.Error("DeleteLinkFromDB throw expcetion", e);
                returnVal = false;
            }

            return Task.FromResult(returnVal);   
        }
    }
}
