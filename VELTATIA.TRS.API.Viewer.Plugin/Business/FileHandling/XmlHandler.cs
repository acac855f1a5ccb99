/*
 * Copy-file handler for XML, registered as "XMLHandler". PostProcessCopyFile acts only when the
 * source path has an extension and its directory name ends with "spl", case-insensitive. First it
 * copies every file from the configured SPLUtility folder into the session folder. Then it
 * rewrites the copied XML so xsi:schemaLocation and the xml-stylesheet href hold bare file names,
 * and saves the result as a "Converted-" file beside it. The bare names resolve in the session
 * folder, where the utility files were placed. Errors are logged and not rethrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;

public class XmlHandler : AbstractCopyFile
{
    private const string SPL = "spl";
    private const string SPLUTILITY = "SPLUtility";
    private const string CONVERTED = "Converted-";
    public override string RegistrationName => "XMLHandler";

    /// <summary>
    /// PostProcessCopyFile
    /// </summary>
    /// <param name="processFile"></param>
    /// <param name="dmsFile"></param>
    protected override void PostProcessCopyFile(ProcessList.ProcessFile processFile, DmsFile dmsFile)
    {
        var extension = Path.GetExtension(processFile.SourceFile);
        string directoryName = Path.GetDirectoryName(processFile.SourceFile);
        try
        {
            // "docs/spl/label.xml" qualifies, and so does "docs/myspl/a.xml", since only the
            // ending is checked; "docs/spl2/a.xml" does not.
            if(!string.IsNullOrEmpty(extension) && !string.IsNullOrEmpty(directoryName) && directoryName.ToLower().EndsWith(SPL))
            {
                ProceedSPLStyleSheet(processFile);
                ProceedSPLSchema(processFile);
            }
        }
        catch (Exception ex)
        {
            _log.Error("Proceed copy file for XML extension failed.", ex);
        }
    }

    /// <summary>
    /// ProceedSPLSchema
    /// </summary>
    /// <param name="processFile"></param>
    private void ProceedSPLSchema(ProcessList.ProcessFile processFile)
    {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, loading does not fetch external DTDs or entities referenced by the
        // document.
        xmlDoc.XmlResolver = null;
        var destFile = Path.Combine(SessionFolder, processFile.DestinationFile);

        //Change attribute xsi:schemaLocation
        xmlDoc.Load(destFile);
        XmlNode rootNode = xmlDoc.DocumentElement;
        if (rootNode != null && rootNode.Attributes != null)
        {
            // The lookup is by the literal qualified name, so only an attribute written with the
            // xsi prefix is found.
            XmlAttribute attr = rootNode.Attributes["xsi:schemaLocation"];
            if (attr != null)
            {
                // Only the text after the last separator is kept, e.g. "../schema/spl.xsd" becomes
                // "spl.xsd".
                var filename = Path.GetFileName(attr.Value);
                attr.Value = filename;

                //Change stylesheet string in xsl-stylesheet
                XmlProcessingInstruction instruction = (XmlProcessingInstruction)xmlDoc.SelectSingleNode("/processing-instruction('xml-stylesheet')");
                Regex regex = new Regex("href=[\"']?((?:.(?![\"']?\\s+(?:\\S+)=|[>\"']))+.)[\"']?", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (instruction != null)
                {
                    // Group 1 is the href value without quotes, e.g. "../xsl/spl.xsl", which
                    // becomes "spl.xsl" below.
                    string href = regex.Match(instruction.Data).Groups[1].Value;
                    var orgFilename = Path.GetFileName(href);
                    instruction.Data = instruction.Data.Replace(href, orgFilename);

                    // For format with style xslt sample1: xml-stylesheet type="text/xsl" media="all" href="5_COA_Part2_Module3_Quality_3_2_P_4_4_Batch_Formula-V1_stylesheet.xslt"
                    var orgFilenameFromDest = Path.GetFileName(destFile);
                    if (orgFilenameFromDest != null)
                    {
                        // The original file is left untouched. "session/label.xml" is saved as
                        // "session/Converted-label.xml"; Replace acts on every occurrence of the
                        // name in the path.
                        xmlDoc.Save(destFile.Replace(orgFilenameFromDest, CONVERTED + orgFilenameFromDest));
                    }
                }
            }
        }
    }

    /// <summary>
    /// ProceedSPLStyleSheet
    /// </summary>
    /// <param name="processFile"></param>
    private void ProceedSPLStyleSheet(ProcessList.ProcessFile processFile)
    {
        string processDir = SessionFolder;
        if (!string.IsNullOrEmpty(processDir))
        {
            string pathUtility = ViewerAppSettings.GetViewerConfigValue<string>(SPLUTILITY, string.Empty);
            if (!string.IsNullOrEmpty(pathUtility))
            {
                // The setting is resolved against the application base directory; an absolute
                // setting replaces that base in Path.Combine.
                pathUtility = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pathUtility);
                if (Directory.Exists(pathUtility))
                {
                    // Only files directly in the folder are copied, not subfolders.
                    foreach (var file in Directory.GetFiles(pathUtility))
                    {
                        var filename = Path.GetFileName(file);
                        if (!string.IsNullOrEmpty(filename))
                        {
                            var destFileName = Path.Combine(processDir, filename);
                            // Existing files with the same name in the session folder are
                            // overwritten.
                            File.Copy(file, destFileName, true);
                        }
                    }
                }
            }
        }
    }
}
