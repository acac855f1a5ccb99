/*
 * Loads the ICH backbone and the regional backbone of an archived submission as XDocuments and
 * rewrites Japanese context-of-use codes in memory before returning them. Each method builds a DMS
 * path from SubmissionPath and a local path from SubmissionVdLocalPath and passes both to the
 * inherited GetXmlDocument. It then overwrites the code attribute of every contextOfUse element
 * whose code has a given prefix. Any exception is caught, and the document held at that point is
 * returned.
 */
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Logic;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Ectd.Region.Interface;

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    public class ArchivedEctd4Repository : ArchivedEctdRepository, IEctdRepository
    {
        public ArchivedEctd4Repository(DmsCredential dmsCredential) : base(dmsCredential) { }

        public override object GetIchSource(Submission submission, EctdApplication application)
        {
            // Starts as an empty document, so a failure before loading returns an empty XDocument.
            // If GetXmlDocument returns something that is not an XDocument, the as-cast stores
            // null, the Root access throws, and null is returned.
            XDocument ichDoc = new XDocument();
            try
            {
                string ichBackBoneFilePath = submission.SubmissionPath + "\\" + submission.IchBackboneFilePath;
                string vdIchBackBoneFilePath = submission.SubmissionVdLocalPath + "\\" + submission.IchBackboneFilePath;
                ichDoc = GetXmlDocument(vdIchBackBoneFilePath, ichBackBoneFilePath, true, submission.LastModifiedDate.ToString(), submission.IndexObjectId) as XDocument;

                // jp_m5.3.7 to ich_5.3.7
                var jpOtherComponents = ichDoc.Root.Descendants()
                                        .Where(node => node.Name.LocalName.Equals("contextOfUse") && GetCodeValue(node).StartsWith("jp_m5.3.7")).Select(node => node.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("code")));
                // The query is deferred, so Any() and foreach each run it again over the tree. The
                // selected code elements are never null: GetCodeValue returns an empty string when
                // code is missing, and that never starts with the prefix.
                if (jpOtherComponents != null && jpOtherComponents.Any())
                {
                    foreach (var jpOtherComponent in jpOtherComponents)
                    {
                        // change 'code' attribute value to the corresponding ich code
                        string codeValue = Util.GetAttributeValueInXmlNode(jpOtherComponent, Ectd4Constants.CODE);
                        if (codeValue == "jp_m5.3.7_other")
                            codeValue = "ich_5.3.7.other";
                        else
                            codeValue = codeValue.Replace("jp_m5", "ich_5");
                        jpOtherComponent.SetAttributeValue(Ectd4Constants.CODE, codeValue);
                    }
                }
            }
            catch
            { }
            return ichDoc;
        }

        /// <summary>
        /// Returns the code attribute of the first child element named code, or an empty string
        /// when there is none, so callers can use StartsWith without a null check.
        /// </summary>
        private string GetCodeValue(XElement contentOfUse)
        {
            XElement codeNode = contentOfUse.Elements().FirstOrDefault(node => node.Name.LocalName.Equals(Ectd4Constants.CODE));
            if (codeNode == null) return "";

            return Util.GetAttributeValueInXmlNode(codeNode, Ectd4Constants.CODE);
        }

        public override object GetRegionSource(Submission submission, EctdApplication application)
        {
            XDocument regionDoc = new XDocument();
            try
            {
                string regionalBackBoneFilePath = submission.SubmissionPath + "\\" + submission.RegionalBackboneFilePath;
                string vdRegionalBackBoneFilePath = submission.SubmissionVdLocalPath + "\\" + submission.VdRegionalBackboneFilePath;
                // Only when the submission is reported as not cached is the regional file first
                // fetched from DMS to the local path. The local path uses
                // VdRegionalBackboneFilePath, while the DMS path uses RegionalBackboneFilePath.
                bool isRemote = IsNotCachedSubmission(submission);

                //Since the region.xml file has not been downloaded from DMS, download it from DMS.
                if (isRemote)
                {
                    DownloadDmsFileToCacheLocation(regionalBackBoneFilePath, vdRegionalBackBoneFilePath, _credential, submission.RegionalObjectId);
                }

                // The third argument is true only when no download happened just above.
                regionDoc = GetXmlDocument(vdRegionalBackBoneFilePath, regionalBackBoneFilePath, !isRemote, submission.LastModifiedDate.ToString(), submission.IndexObjectId) as XDocument;

                // jp_other to jp_m1.jp_other
                var jpOtherComponents = regionDoc.Root.Descendants()
                                        .Where(node => node.Name.LocalName.Equals("contextOfUse") && GetCodeValue(node).StartsWith("jp_other")).Select(node => node.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("code")));
                // Every match, such as jp_other or jp_other_x, gets the same code jp_m1.jp_other.
                // That value no longer starts with jp_other, so running the query again does not
                // select it.
                if (jpOtherComponents != null && jpOtherComponents.Any())
                {
                    foreach (var jpOtherComponent in jpOtherComponents)
                    {
                        // change 'code' attribute value to 'jp_m1.jp_other'
                        jpOtherComponent.SetAttributeValue(Ectd4Constants.CODE, "jp_m1.jp_other");
                    }
                }
            }
            catch
            { }
            return regionDoc;
        }
    }
}
