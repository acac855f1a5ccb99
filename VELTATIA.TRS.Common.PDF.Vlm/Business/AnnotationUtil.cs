/*
 * Turns FDF annotation bytes into XFDF plus a list of VAnnoCustomInfo records, and writes such
 * records back into FDF files saved under a per-user temp folder. ExportAnnoXml opens the bytes
 * through a document from the injected GetFdfDocument factory and reads the custom entries with
 * ExtractCustomeInfo. SaveFDFAnnotation goes the other way: saveFDFAnnotation writes the entries
 * and saves to a GUID-named file from generateFdfFilePath. The VELVOVO keys and NM are written
 * under the same names they are read from, so a record survives the round trip, with the private
 * flag held as "1"/"0" in the record and "True"/"False" in the file. GetAnnoUsers separately maps
 * data rows to AnnoUser ownership flags.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    /// <summary>
    /// Reads and writes annotation data through FDF documents, carrying the VELVOVO custom fields
    /// between the document and VAnnoCustomInfo lists, and keeps the per-user temp folder for saved
    /// FDF files.
    /// </summary>
    public class AnnotationUtil
    {
        /// <summary>
        /// Each call yields a new document; every use below wraps it in using, so it is disposed
        /// after one open-and-read or open-and-save.
        /// </summary>
        [Dependency]
        public Func<IFdfDocument2> GetFdfDocument { get; set; }

        /// <summary>
        ///  This Method return the annotation owner and allow who can delete and read-only
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public IList<AnnoUser> GetAnnoUsers(DataRowCollection ds, String currentUser)
        {
            // A null row collection yields an empty list rather than null; otherwise each row must
            // hold AUTHOR, OWNER, ANNOTATION_KEY, ISMIGRATE and DOCUMENT_KEY, the last three
            // convertible to long.
            List<AnnoUser> annoUsers = new List<AnnoUser>();
            if (ds == null) return annoUsers;

            for (int i = 0; i < ds.Count; i++)
            {
                AnnoUser user = new AnnoUser();
                user.Author = Convert.ToString(ds[i]["AUTHOR"]);
                user.Owner = Convert.ToString(ds[i]["OWNER"]);
                user.AnnotKey = Convert.ToInt64(ds[i]["ANNOTATION_KEY"]);
                user.IsMigrate = Convert.ToInt64(ds[i]["ISMIGRATE"]);
                user.DocumentKey = Convert.ToInt64(ds[i]["DOCUMENT_KEY"]);
                // Both sides are lowered before comparing, so currentUser "ABC" and OWNER "abc"
                // give true; the same flag grants update, and no row starts as deleted.
                bool blIsCurrentUser = currentUser.ToLower().CompareTo(user.Owner.ToLower()) == 0;
                user.blCurrentUser = blIsCurrentUser;
                user.blUpdate = blIsCurrentUser;
                user.blDeleted = false;
                annoUsers.Add(user);
            }
            return annoUsers;
        }

        public string ExportAnnoXml(byte[] fdfData, out List<VAnnoCustomInfo> annoInfos)
        {
            // annoInfos is empty for null input or when Open fails, but if SaveAsXFDF fails after
            // extraction it keeps the extracted records while the returned XML is empty.
            annoInfos = new List<VAnnoCustomInfo>();
            string srAnnotXML = "";
            if (fdfData != null)
            {
                try
                {
                    using (IFdfDocument2 fdfDoc = GetFdfDocument())
                    {
                        fdfDoc.Open(fdfData);
                        //Extract Custom Info for each anno
                        annoInfos = ExtractCustomeInfo(fdfDoc);
                        srAnnotXML = fdfDoc.SaveAsXFDF();
                    }
                }
                catch
                {
                    srAnnotXML = "";
                }
            }
            return srAnnotXML;
        }

        private List<VAnnoCustomInfo> ExtractCustomeInfo(IFdfDocument2 fdfDoc)
        {
            List<VAnnoCustomInfo> annoInfos = new List<VAnnoCustomInfo>();
            try
            {
                // An error anywhere in the loop is logged, and the records collected before it are
                // returned.
                List<Dictionary<String, String>> dictionaries = fdfDoc.GetAllDictionary();
                foreach (Dictionary<String, String> dict in dictionaries)
                {
                    VAnnoCustomInfo vanno = new VAnnoCustomInfo();
                    // Empty means the flag was absent; the save step then writes no
                    // VELVOVO:PRIVATEANNOT entry.
                    vanno.IsPrivAnno = "";
                    // Each key is matched exactly against the known names; unknown keys are
                    // ignored.
                    foreach (var entry in dict)
                    {
                        String key = entry.Key;
                        if (key.CompareTo("VELVOVO:APPNAME") == 0)
                        {
                            vanno.AppName = entry.Value;
                        }
                        if (key.CompareTo("VELVOVO:PRIVATEANNOT") == 0)
                        {
                            String v = entry.Value;
                            // The value is trimmed and lowercased, so " TRUE " or "1" give "1",
                            // and any other value, e.g. "no", gives "0".
                            if (v.Trim().ToLower().CompareTo("true") == 0 || v.Trim().ToLower().CompareTo("1") == 0)
                            {
                                vanno.IsPrivAnno = "1";
                            }
                            else
                            {
                                vanno.IsPrivAnno = "0";
                            }
                        }
                        if (key.CompareTo("VELVOVO:ANNOTGROUPNAME") == 0)
                        {
                            vanno.GroupName = entry.Value;
                        }
                        if (key.CompareTo("VELVOVO:CREATEDBY") == 0)
                        {
                            vanno.CreateBy = entry.Value;
                        }
                        if (key.CompareTo("VELVOVO:USERNAME") == 0)
                        {
                            vanno.Username = entry.Value;
                        }
                        if (key.CompareTo("NM") == 0)
                        {
                            vanno.ID = entry.Value;
                        }
                        if (key.CompareTo("Page") == 0) // page number start from 0
                        {
                            // The stored page is zero-based and the record is one-based, so "0"
                            // becomes "1"; a non-numeric value throws and ends the whole
                            // extraction through the catch below.
                            vanno.PageNumber = (Convert.ToInt32(entry.Value) + 1).ToString();
                        }
                    }
                    // Only annotations carrying a group name, creator or user name are kept; one
                    // with just NM, page or app name is dropped.
                    if (vanno.GroupName.Length > 0 || vanno.CreateBy.Length > 0 || vanno.Username.Length > 0)
                    {
                        annoInfos.Add(vanno);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("ExtractCustomeInfo Error while extract custome fields of Annotation in FDF:", e);
            }
            return annoInfos;
        }

        public bool SaveFDFAnnotation(String FDFXml, String PriFDFXml, IList<VAnnoCustomInfo> fDFAnnoInfos,
            IList<VAnnoCustomInfo> priFDFAnnoInfos, String user, out String fdfFilePath, out String privFdfFilePath)
        {
            // The private file is attempted only after the public one succeeds; if the first
            // fails, privFdfFilePath stays empty and false is returned.
            privFdfFilePath = "";
            bool blResult = saveFDFAnnotation(FDFXml, fDFAnnoInfos, user, out fdfFilePath);
            if (blResult)
            {
                blResult = saveFDFAnnotation(PriFDFXml, priFDFAnnoInfos, user, out privFdfFilePath);
            }
            return blResult;
        }

        private bool saveFDFAnnotation(String fDFXml, IList<VAnnoCustomInfo> fDFAnnoInfos,String user,out String fdfFilePath) 
        {
            fdfFilePath = "";
            // Empty XML counts as success with no file and an empty path, which DeleteFDFFile then
            // skips.
            if (fDFXml.Length == 0) return true;
            bool result = false;
            try
            {
                using (IFdfDocument2 fdfDoc = GetFdfDocument())
                {
                    fdfDoc.Open(fDFXml);
                    List<Dictionary<String, String>> dictList = new List<Dictionary<string, string>>();
                    foreach (VAnnoCustomInfo annoCustomInfo in fDFAnnoInfos)
                    {
                        // Records without an ID are skipped, so every dictionary passed on carries
                        // an NM entry, the key name given to SetAllDictionary below.
                        if (String.IsNullOrEmpty(annoCustomInfo.ID))
                        {
                            continue;
                        }
                        Dictionary<String, String> dict = new Dictionary<string, string>();
                        dict.Add("NM", annoCustomInfo.ID);
                        dict.Add("VELVOVO:ANNOTGROUPNAME", annoCustomInfo.GroupName);
                        dict.Add("VELVOVO:CREATEDBY", annoCustomInfo.CreateBy);
                        dict.Add("VELVOVO:USERNAME", annoCustomInfo.Username);
                        if (!String.IsNullOrEmpty(annoCustomInfo.AppName))
                        {
                            dict.Add("VELVOVO:APPNAME", annoCustomInfo.AppName);
                        }

                        // "1" is written as "True" and any other non-empty value as "False", which
                        // ExtractCustomeInfo reads back as "1" and "0".
                        if (!String.IsNullOrEmpty(annoCustomInfo.IsPrivAnno))
                        {
                            if (annoCustomInfo.IsPrivAnno.Trim().Equals("1"))
                                dict.Add("VELVOVO:PRIVATEANNOT", "True");
                            else
                                dict.Add("VELVOVO:PRIVATEANNOT", "False");
                        }
                        dictList.Add(dict);
                    }
                    fdfDoc.SetAllDictionary(dictList, "NM");

                    // The path is assigned before Save, so if Save throws, the caller gets false
                    // together with a path that may hold no file.
                    fdfFilePath = generateFdfFilePath(user);
                    fdfDoc.Save(fdfFilePath);
                    result = true;
                }
            }
            catch (Exception e) //Some XML-data cannot parsed by FdfDocument. Ignore it!
            {
                Log.Error("saveFDFAnnotation Error while extract custome fields of Annotation in FDF:", e);
            }
            return result;
        }

        private string generateFdfFilePath(string user)
        {
            // A fresh GUID per call keeps the public and private saves of one request from landing
            // on the same file.
            string fdfFileName = Guid.NewGuid().ToString() + ".FDF";
            String fdfFilePath = Path.Combine(GetVLMTempFolder(user), fdfFileName);
            return fdfFilePath;
        }

        public void DeleteFDFFile(string filePath)
        {
            // An empty path, as returned for empty XML, is skipped.
            if (filePath.Length > 0)
                File.Delete(filePath);
        }

        /// <summary>
        /// Built once from the first user passed; later calls return that same folder whatever user
        /// they pass.
        /// </summary>
        private string _vlmTempFolder;
        public string GetVLMTempFolder(string user)
        {
            if (string.IsNullOrEmpty(_vlmTempFolder))
            {
                // Yields ApplicationData\VELTATIA\<user>\VLM\ with a trailing separator, so a file
                // name can be appended directly.
                _vlmTempFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                + Path.DirectorySeparatorChar + "VELTATIA" + Path.DirectorySeparatorChar + user +
                Path.DirectorySeparatorChar + "VLM" + Path.DirectorySeparatorChar;
            }
            // Checked on every call, so a folder removed after the first call is created again.
            if (!Directory.Exists(_vlmTempFolder))
            {
                Directory.CreateDirectory(_vlmTempFolder);
            }
            return _vlmTempFolder;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
