/*
 * Supplies the ICH and regional backbone documents of an archived EAEU submission through the base
 * repository's GetXmlDocument. When the submission is not yet cached, the regional XML is first
 * downloaded to a .tmp file. ExactXmlAndDocuments then streams it into a rewritten copy: namespace
 * prefixes are dropped, each document code is translated, and each Base64 document body is written
 * out as a file under the folder its code maps to. With the DMS cache path configured, the
 * rewritten XML and the extracted files are uploaded to the DMS and deleted locally.
 */
namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    using log4net;
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using VELTATIA.TRS.Viewer.DmsUtility;
    using VELTATIA.TRS.Viewer.Ectd.Entity;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using Viewer.Configuration;
    using VELTATIA.TRS.Viewer.Ectd.Logic;

    public class ArchivedEAEURepository : ArchivedEctdRepository
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ArchivedEAEURepository));

        public ArchivedEAEURepository(DmsCredential dmsCredential)
            : base(dmsCredential)
        {
        }

        public override object GetIchSource(Submission submission, EctdApplication application)
        {
            // The DMS path and the local cache path both join the submission folder and the
            // backbone's relative path with a backslash.
            string ichPath = $@"{submission.SubmissionPath}\{submission.IchBackboneFilePath}";
            string cachedLocation = $@"{submission.SubmissionVdLocalPath}\{submission.IchBackboneFilePath}";
            return GetXmlDocument(cachedLocation, ichPath, true, submission.LastModifiedDate.ToString(), submission.IndexObjectId);
        }

        public override object GetRegionSource(Submission submission, EctdApplication application)
        {
            string regionPath = $@"{submission.SubmissionPath}\{submission.RegionalBackboneFilePath}";
            string cachedLocation = $@"{submission.SubmissionVdLocalPath}\{submission.VdRegionalBackboneFilePath}";
            // The download and rewrite happen only when the base repository reports the submission
            // as not cached; the same flag, negated, is passed on to GetXmlDocument.
            bool needCacheLocal = IsNotCachedSubmission(submission);
            if (needCacheLocal)
            {
                // With the DMS cache path configured, the rewritten XML is written beside a new
                // temp file's directory, because it is uploaded and deleted afterwards; otherwise
                // it goes straight to the local cache location.
                string dmsCacheFolder = CacheConfiguration.Instance.IsDMSCachePath()
                    ? Path.Combine(Path.GetDirectoryName(new WCF.DMS.Utilities.TempFile().FullName), submission.RegionalBackboneFilePath)
                    : cachedLocation;
                string tempFile = dmsCacheFolder + ".tmp";
                DmsAccessUtil.SaveDmsFileToLocal(tempFile, regionPath, submission.RegionalObjectId, _credential);
                ExactXmlAndDocuments(tempFile, dmsCacheFolder, Path.GetDirectoryName(cachedLocation));
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
            XDocument regionalDoc = GetXmlDocument(cachedLocation, regionPath, !needCacheLocal, submission.LastModifiedDate.ToString(), submission.RegionalObjectId) as XDocument;
            // A null result, or one that is not an XDocument, is logged and returned as null.
            if (regionalDoc == null)
            {
                _log.Error($"Can not read file {ViewerAppSettings.GetEAEUIndexFileName()} of submission {submission.SequenceNumber}");
                return null;
            }
            return regionalDoc;
        }

        /// <summary>
        /// Copies the XML node by node: elements, end elements, text and whitespace; other node
        /// types are dropped. The leaf path set by a DrugRegistrationDocCode is used for every
        /// following DocCopyBinaryText until the next code, so each code must come before its
        /// document body.
        /// </summary>
        private void ExactXmlAndDocuments(string inputXmlFile, string outputXmlFile, string cacheLocation)
        {
            // Processing the leaf content at the same time
            string outputFolder = Path.GetDirectoryName(outputXmlFile);
            EAEUTemplateIds templateIds = new EAEUTemplateIds();
            string leafPath = "";
            bool isDmsCache = CacheConfiguration.Instance.IsDMSCachePath();
            string mediaExtension = "";
            using (XmlWriter writer = XmlWriter.Create(outputXmlFile))
            {
                using (XmlReader reader = XmlReader.Create(inputXmlFile))
                {
                    string currentElement = "";
                    string currentDocName = "";
                    bool readAhead = false;
                    while (readAhead || reader.Read())
                    {
                        readAhead = false;
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                string[] localName = reader.Name.Split(':');
                                // Only the local part of a prefixed name is kept; "m1:DocName"
                                // becomes "DocName".
                                currentElement = (localName.Length == 1 ? localName[0] : localName[1]);
                                writer.WriteStartElement(currentElement);
                                if (reader.HasAttributes)
                                {
                                    // The original code attribute of DrugRegistrationDocCode is
                                    // dropped. A new code attribute is opened below and filled by
                                    // the element's text, which is then replaced by the translated
                                    // code.
                                    if (string.Compare(currentElement, "DrugRegistrationDocCode", true) != 0)
                                        writer.WriteAttributes(reader, true);
                                    else
                                    {
                                        while (reader.MoveToNextAttribute())
                                            if (reader.Name != "code")
                                                writer.WriteAttributeString(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                                        reader.MoveToElement();
                                    }
                                }
                                if (string.Compare(currentElement, "DrugRegistrationDocCode", true) == 0)
                                    writer.WriteStartAttribute("code");
                                if (reader.IsEmptyElement && string.Compare(currentElement, "DocCopyBinaryText", true) != 0)
                                    writer.WriteEndElement();
                                if (string.Compare(currentElement, "DocCopyBinaryText", true) == 0)
                                {
                                    if (reader.HasAttributes)
                                        mediaExtension = reader.GetAttribute("mediaTypeCode");
                                    // Reading the content moves the reader past the element's end.
                                    // readAhead stops the loop from reading again and skipping the
                                    // next node, and the element is closed here because its
                                    // EndElement is never seen.
                                    string binaryContent = reader.ReadElementContentAsString();
                                    readAhead = true;
                                    // An empty body writes the literal text "binaryContent". A
                                    // non-empty body is saved as a file and left out of the
                                    // rewritten XML.
                                    if (string.IsNullOrEmpty(binaryContent))
                                        writer.WriteString("binaryContent");
                                    else
                                        ProcessBinaryContent(isDmsCache, binaryContent, outputFolder, leafPath, currentDocName, mediaExtension, cacheLocation);
                                    writer.WriteEndElement();
                                }
                                break;
                            case XmlNodeType.EndElement:
                                currentElement = "";
                                mediaExtension = "";
                                writer.WriteEndElement();
                                break;
                            case XmlNodeType.Text:
                                if (string.Compare(currentElement, "DocName", true) == 0)
                                    currentDocName = reader.Value;
                                // DrugRegistrationDocCode element contain the code of leaf path
                                // case sample:
                                // 
                                //<m1:DrugRegistrationDocCode code="01.00.e0.04_Final List of Documents List.doc">01.00.e0.04</m1:DrugRegistrationDocCode>
                                //<m1:DocName>01.00.e0.04_Final List of Documents List.doc</m1:DocName>
                                //<m1:DrugRegistrationDocCode code="01.01.List of Module 1 Folders and Files_Final List of Folders and Files_List">01.01</m1:DrugRegistrationDocCode>
                                //<m1:DocName>01.01_List of Module 1 Folders and Files_Final List of Folders and Files_List.xls</m1:DocName>
                                if (string.Compare(currentElement, "DrugRegistrationDocCode", true) == 0)
                                {
                                    writer.WriteString(reader.Value);
                                    writer.WriteEndAttribute();
                                    // The code is left-padded with zeros to five characters before
                                    // translation, so "1.01" becomes "01.01". If the leaf path
                                    // equals the translated code, the code was not found, and the
                                    // following document bodies are skipped.
                                    var translatedCode = templateIds.GetTranslationCode(reader.Value.PadLeft(5, '0'));
                                    writer.WriteString(translatedCode);
                                    leafPath = templateIds.GetLeafPath(translatedCode);
                                    if (leafPath.Equals(translatedCode))
                                        leafPath = null; // Not found code
                                }
                                else
                                    writer.WriteString(reader.Value);
                                break;
                            case XmlNodeType.Whitespace:
                                writer.WriteWhitespace(reader.Value);
                                break;
                        }
                        writer.Flush();
                    }
                    reader.Close();
                }
                writer.Close();
            }
            // The rewritten XML is uploaded into the cache folder under its own file name, then
            // deleted locally.
            if (isDmsCache)
            {
                // Write the convert xml file to dms, then delete it.
                DmsAccessUtil.UploadFileToDMS(outputXmlFile, cacheLocation + @"\" + Path.GetFileName(outputXmlFile), _credential);
                File.Delete(outputXmlFile);
            }
        }

        /// <summary>
        /// Writes one document under outputFolder/leafPath/DocName. A null leaf path skips it, and
        /// so does a name that resolves outside that folder, such as "..\x.pdf".
        /// </summary>
        private void ProcessBinaryContent(bool isDmsCache, string binaryContent, string outputFolder, string leafPath, string currentDocName, string fileExtension, string cacheLocation)
        {
            if (leafPath == null) return; // Invalid translated code
            string outputFile = Path.Combine(outputFolder, leafPath).Replace("/", @"\");
            string fileName = Path.Combine(outputFile, currentDocName);
            if (!IsInsideFolder(outputFile, fileName))
            {
                _log.Error($"Document name {currentDocName} does not resolve to a file inside {outputFile}");
                return;
            }
            if (!Directory.Exists(outputFile))
            {
                Directory.CreateDirectory(outputFile);
            }
            string currentFileExtensions = Path.GetExtension(fileName); // base64 file name may not contain file extension
            // Only the part of mediaTypeCode from its last dot is appended, so "doc.pdf" adds
            // ".pdf" and a value with no dot adds nothing.
            if (string.IsNullOrEmpty(currentFileExtensions) && !string.IsNullOrEmpty(fileExtension))
                fileName += Path.GetExtension(fileExtension);
            WriteDocumentTo(fileName, binaryContent);
            if (isDmsCache)
            {
                string location = string.IsNullOrEmpty(leafPath) ? cacheLocation : Path.Combine(cacheLocation, leafPath).Replace("/", @"\");
                // The upload uses the DocName without any extension added above, and the local
                // file is deleted afterwards.
                DmsAccessUtil.UploadFileToDMS(fileName, Path.Combine(location, currentDocName), _credential);
                File.Delete(fileName);
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // A separator is appended to the base so that "C:\a\bc" is not counted as inside
            // "C:\a\b". The comparison ignores case, and an empty folder means the current
            // directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private void WriteDocumentTo(string fullPath, string content)
        {
            try
            {
                // Any failure to decode the Base64 or to write the file is rethrown as a plain
                // Exception with the message "Invalid XML File Format", and the original exception
                // is not kept.
                byte[] bytes = Convert.FromBase64String(content);
                File.WriteAllBytes(fullPath, bytes);
            }
            catch (Exception)
            {
                throw new Exception("Invalid XML File Format");
            }
        }
    }
}
