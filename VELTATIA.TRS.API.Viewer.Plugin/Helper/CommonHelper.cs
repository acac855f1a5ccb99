/*
 * Supplies a fixed colour palette and post-processes PDFs by running command-line tools.
 * ProcessLinearlizeAndXFAForm writes a linearized copy of the input stream through the injected
 * document helper and checks it for XFA forms. When XFA is found, it moves the output aside to a
 * ".tmp" file. It can then rewrite margin styles in that file through a chain of qpdf runs
 * (SanitizeXfaRichTextMarginsAsync), and finally runs the flattener executable to produce the
 * destination file again. Every external process goes through ExecuteCommandAsysnc, which returns
 * the exit code that each step uses to choose between its result and the original file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using Unity;

using static System.Net.Mime.MediaTypeNames;

namespace VELTATIA.TRS.API.Viewer.Plugin.Helper
{
    public class CommonHelper
    {
        protected static ILog Log = LogManager.GetLogger(typeof(CommonHelper));

        /// <summary>
        /// Unity fills this factory through property injection, so it is null on an instance that
        /// was created without the container. Each call yields a helper that the caller disposes.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.Common.PDF.Vlm.Helpers.DmsHelper> GetDmsHelper { get; set; }

        /// <summary>
        /// Read once per flattening run to pick the flatten mode and whether margin sanitizing
        /// runs.
        /// </summary>
        [Dependency]
        public Func<IConfiguration> GetConfiguration { get; set; }

        // DefaultColors contains 49 colors array
        public static string[] DefaultColors
        {
            get
            {
                // Each read builds a new 49-entry array, so a caller can change its copy without
                // affecting later reads.
                return new string[] {
                    "#009CCC", "#CCCCCC", "#FBD144", "#F58B1F", "#C0B6E9", "#FCFEA8", "#E4F3F3", "#F9CCE8",
                    "#E60017","#DB552C","#8DC54B","#F77268","#07B1BC","#8B324D","#204863","#A7B9D7","#A57037","#4CDA7F",
                    "#CCFF00","#B062BA","#0091E4","#022C49","#FFFF66","#DD8924","#D7EA04","#ACBF60","#00AB66","#5F9EA0",
                    "#ED9121","#00CCCC","#367588","#8FFDD5","#808080","#FFBC00","#AC2AAC","#0D7D0D","#0D7D0D","#66CD00",
                    "#015A6F","#B5D7C4","#DC3271","#54E9AD","#8E65D5","#155305","#E84A5D","#143E7B","#CEF109","#406A91",
                    "#F7F9F9"
                };

            }
        }

        // A method to run the command 
        public static async Task<int> ExecuteCommandAsysnc(string command)
        {
            // Disposing the process only releases its handle; a tool that is still running is not
            // killed when an exception leaves this method.
            using var process = new Process();
            try
            {
                // The command goes through "cmd.exe /C", so it is parsed by the shell: quoting is
                // the caller's job, and a tool that cannot be found is reported by cmd as a
                // non-zero exit code rather than an exception. Exceptions from Start are not
                // caught here and reach the caller.
                var processInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/C " + command,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                process.StartInfo = processInfo;
                process.Start();

                // Read output and error asynchronously
                var outputTask = process.StandardOutput.ReadToEndAsync();
                // Both pipes are drained before waiting for exit, because a child that fills an
                // unread output buffer blocks and would never exit.
                var errorTask = process.StandardError.ReadToEndAsync();

                await process.WaitForExitAsync();

                // Get the results
                string output = await outputTask;
                string error = await errorTask;
                int exitCode = process.ExitCode;

                // Enhanced logging for qpdf operations
                if (command.ToLowerInvariant().Contains("qpdf"))
                {
                    // The log format depends only on whether the command text contains "qpdf" in
                    // any case. Any other command, including the version checks, is logged under
                    // the flattener's name.
                    if (!string.IsNullOrEmpty(output))
                    {
                        Log.Debug($"qpdf output: {output}");
                    }

                    if (!string.IsNullOrEmpty(error))
                    {
                        // A run can log both this warning and the error below: exit code 3 with
                        // stderr text gives a Warn line and then a "failed" Error line, because
                        // the second check tests for any non-zero code.
                        if (exitCode == 3)
                        {
                            // qpdf exit code 3 is often recoverable and just indicates warnings
                            Log.Warn($"qpdf warnings (exit code 3): {error}");
                        }
                        else
                        {
                            Log.Error($"qpdf error (exit code {exitCode}): {error}");
                        }
                    }

                    if (exitCode != 0)
                    {
                        // Provide more detailed error information for qpdf
                        string exitMessage = GetQpdfExitCodeMessage(exitCode);
                        Log.Error($"qpdf failed with exit code {exitCode}: {exitMessage}");
                    }
                }
                else
                {
                    // Logging for non-qpdf commands
                    if (!string.IsNullOrEmpty(output))
                    {
                        Log.Debug($"PDFFormsFlattener output: {output}");
                    }

                    if (!string.IsNullOrEmpty(error))
                    {
                        Log.Warn($"PDFFormsFlattener error: {error}");
                    }

                    if (exitCode != 0)
                    {
                        Log.Error($"PDFFormsFlattener failed with exit code: {exitCode}");
                    }
                }

                // The exit code is returned as-is; callers decide which codes count as success.
                // The qpdf steps accept 0 or 3, while the flattener and the linearize step accept
                // only 0.
                return exitCode;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Gets more detailed information about qpdf exit codes
        /// </summary>
        private static string GetQpdfExitCodeMessage(int exitCode)
        {
            // Maps a code to a text for the log only; for example, 2 gives the "Error" text, and 1
            // or 9009 falls to the unknown-code text.
            return exitCode switch
            {
                0 => "Success",
                2 => "Error - qpdf encountered a problem that prevented it from completing the operation",
                3 => "Warning - qpdf encountered issues but was able to complete the operation (often indicates recoverable PDF problems)",
                _ => $"Unknown qpdf exit code: {exitCode}"
            };
        }

        /// <summary>
        /// Returns true on every path that completes, so the result does not tell whether
        /// flattening ran or succeeded. A null stream writes nothing. Exceptions from the document
        /// helper or the file moves reach the caller.
        /// </summary>
        public async Task<bool> ProcessLinearlizeAndXFAForm(Stream fileStream, string destinationFile)
        {
            if (fileStream != null)
            {
                // Both flags are filled by Linearlize through ref parameters, so their values
                // after the call come from that method.
                bool isLinerlized = false;
                bool hasXFAForms = false;

                // Take input from a  file and save output to a file.
                // This will remove other xml data and only leave the form fields.
                // This will also linearlize the PDF.
                using (var dmsHelper = GetDmsHelper())
                {
                    using (IDocument2 document = dmsHelper.GetDocument())
                    {
                        document?.Linearlize(fileStream, destinationFile, ref isLinerlized, ref hasXFAForms);
                    }

                    // Run as a second check only when the linearize pass did not report XFA. It
                    // reopens the same stream, which must still be readable at this point.
                    if (!hasXFAForms)
                    {
                        using (IDocument2 document = dmsHelper.OpenDocument(fileStream))
                        {
                            hasXFAForms = document?.containsXFA() ?? false;
                        }
                    }
                }

                // Closed only after both document passes, because either pass may read it.
                fileStream?.Close();

                // if we have XFA forms, we will flatten them using PDFFormsFlattener
                if (hasXFAForms)
                {
                    bool restore = false;
                    try
                    {
                        // since its destination.pdf, we will not able to modify the file
                        // we will convert the file to tmp file
                        var tmpFile = destinationFile + ".tmp";
                        // Overwrites any ".tmp" left from an earlier run. From here until restore
                        // is cleared, the finally block moves this file back so that the
                        // destination is never left missing.
                        File.Move(destinationFile, tmpFile, true);
                        restore = true;

                        // When the tool is reported unavailable, restore stays true, so the
                        // finally block puts the unflattened file back under the destination name.
                        if (IsPDFFormsFlattenerAvailableAsync() == false)
                        {
                            Log.Warn("PDFFormsFlattener.exe command is not available on this system. XFA form flattening will be skipped. The original file will be used. Please install PDFFormsFlattener to enable XFA flattening: https://www.datalogics.com/products/pdf/pdf-forms-flattener/");
                        }
                        else
                        {
                        // get the flatten mode from the configuration
                        var configuration = GetConfiguration();
                        // A present configuration that lacks the key returns null, which becomes
                        // "asprinted".
                        var mode = configuration?.GetValue<string>("PDFFormsFlattener:FlattenMode") ?? "asprinted";
                        
                        // Sanitize XFA rich-text margins that cause PDFFormsFlattener to fail
                        bool sanitizeRichText = configuration?.GetValue<bool>("PDFFormsFlattener:SanitizeRichTextMargins") ?? true;
                        // The "?? true" default applies only when no configuration object exists;
                        // a configuration missing the key gives false, because GetValue<bool>
                        // returns false for an absent key.
                        if (sanitizeRichText)
                        {
                            // May switch tmpFile to a new "_sanitized.pdf" path in the same
                            // folder. The original ".tmp" stays in place, so the failure path and
                            // the cleanup below still find it.
                            tmpFile = await SanitizeXfaRichTextMarginsAsync(tmpFile);
                        }
                        
                        Log.Info($"Flattening sanitized XFA forms with mode '{mode}'.");
                        // The input and output paths are quoted for cmd, while mode is inserted as
                        // configured.
                        var exitCode = await CommonHelper.ExecuteCommandAsysnc($@"PDFFormsFlattener.exe --input ""{tmpFile}"" --output ""{destinationFile}""  --flatten {mode}");

                        // On a non-zero exit, the pre-flattening file goes back to the destination
                        // name, replacing whatever the tool may have written there.
                        if (exitCode != 0 && File.Exists(destinationFile + ".tmp"))
                        {
                            // if the flattening fails, we will keep the original file
                            File.Move(destinationFile + ".tmp", destinationFile, true);
                        }
                        // Cleared after the tool has run, whatever its exit code, so the finally
                        // block deletes a leftover ".tmp" instead of restoring it.
                        restore = false;
                        }
                    }
                    finally
                    {
                        // Runs on success, failure and exceptions alike. It tests the fixed ".tmp"
                        // name, not the tmpFile variable, so a sanitized copy is not handled here.
                        if (File.Exists(destinationFile + ".tmp"))
                        {
                            if (restore)
                                File.Move(destinationFile + ".tmp", destinationFile, true);
                            else
                                File.Delete(destinationFile + ".tmp");
                        }
                    }

                }

            }
            return true;
        }



        /// <summary>
        /// False for any non-zero exit code and for any exception while starting or reading the
        /// process.
        /// </summary>
        private async Task<bool> IsQpdfAvailableAsync()
        {
            try
            {
                return await ExecuteCommandAsysnc("qpdf --version") == 0;
            }
            catch (Exception ex)
            {
                Log.Debug("qpdf availability check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The answer depends only on whether this call throws; the exit code of the started
        /// command is not examined.
        /// </summary>
        private bool IsPDFFormsFlattenerAvailableAsync()
        {
            try
            {
                ExecuteCommandAsysnc("PDFFormsFlattener.exe");

                return true;
            }
            catch (Exception ex)
            {
                Log.Debug("PDFFormsFlattener availability check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sanitizes XFA rich-text content within a PDF by converting invalid margin-top and margin-bottom
        /// declarations to padding-top and padding-bottom to ensure PDFFormsFlattener can process the forms.
        /// </summary>
        /// <param name="inputPdfPath">Path to the input PDF file to sanitize</param>
        /// <returns>Path to the sanitized PDF file (may be the same as input if no changes needed)</returns>
        private async Task<string> SanitizeXfaRichTextMarginsAsync(string inputPdfPath)
        {
            try
            {
                // Each early return hands back the input path unchanged, so the caller flattens
                // the unsanitized file.
                if (await IsQpdfAvailableAsync() == false)
                {
                    Log.Warn("qpdf command is not available on this system. XFA rich-text margin sanitization will be skipped. Please install qpdf to enable this feature: https://qpdf.sourceforge.io/");
                    return inputPdfPath;
                }


                Log.Info($"Sanitizing XFA rich-text margins in PDF: {Path.GetFileName(inputPdfPath)}");

                // Create temporary file paths
                var baseName = Path.GetFileNameWithoutExtension(inputPdfPath);
                var directory = Path.GetDirectoryName(inputPdfPath);
                // Working files are named from the input's base name in its own folder. For an
                // input "a.pdf.tmp" they are "a.pdf_expanded.qdf.pdf", "a.pdf_sanitized.pdf" and
                // "a.pdf_sanitized_linear.pdf".
                var qdfPath = Path.Combine(directory, $"{baseName}_expanded.qdf.pdf");

                // Step 1: Expand PDF to QDF format (human-readable XML within PDF)
                // Use --object-streams=disable to preserve content streams as readable text
                var expandCmd = $@"qpdf --qdf --object-streams=disable ""{inputPdfPath}"" ""{qdfPath}""";
                Log.Debug($"Expanding PDF to QDF: {expandCmd}");
                // Expanding to QDF comes first because the regex below can only match XFA text
                // that is stored uncompressed in the file.
                var expandExitCode = await CommonHelper.ExecuteCommandAsysnc(expandCmd);
                
                if (expandExitCode != 0)
                {
                    Log.Warn($"Failed to expand PDF to QDF (exit code: {expandExitCode}). Using original file.");
                    return inputPdfPath;
                }

                // Step 2: Read the QDF content as text
                var content = File.ReadAllText(qdfPath, Encoding.Latin1);

                // Step 3: Apply conservative regex to replace only at content scope
                // Look for style attributes that contain margin-top or margin-bottom
                var wasModified = false;
                // Changed only inside the match callback below, so these values are final once
                // Replace returns.
                var modificationCount = 0;
                
                // Matches every double-quoted style attribute anywhere in the file, not only
                // inside XFA. The lazy group stops at the first closing quote.
                var styleWithMarginsPattern = new Regex(@"style\s*=\s*""([^""]*?)""", RegexOptions.IgnoreCase);
                // For style="margin-top:4pt;color:red", the inner value becomes
                // "padding-top:4pt;color:red". Each value runs up to the next semicolon, or to the
                // end of the attribute when there is none.
                content = styleWithMarginsPattern.Replace(content, match =>
                {
                    var styleValue = match.Groups[1].Value;
                    var originalStyleValue = styleValue;
                    
                    // Replace margin-top with padding-top
                    styleValue = Regex.Replace(styleValue, @"margin-top\s*:\s*([^;]+)", "padding-top:$1", RegexOptions.IgnoreCase);
                    
                    // Replace margin-bottom with padding-bottom  
                    styleValue = Regex.Replace(styleValue, @"margin-bottom\s*:\s*([^;]+)", "padding-bottom:$1", RegexOptions.IgnoreCase);
                    
                    if (styleValue != originalStyleValue)
                    {
                        wasModified = true;
                        Log.Debug($"Modified style #{++modificationCount}: '{originalStyleValue}' -> '{styleValue}'");
                    }
                    
                    // Every match is rewritten as style="...", which also changes forms such as
                    // STYLE = "x". Such changes are discarded unless a margin was found, because
                    // the file is only written back when wasModified is set.
                    return $"style=\"{styleValue}\"";
                });

                // Latin-1 maps each byte 0–255 to one character and back, so binary data in the
                // QDF survives the text read and write.
                if (wasModified)
                {
                    Log.Info($"Applied {modificationCount} margin-to-padding conversions in XFA rich-text styles.");
                    
                    // Step 4: Write the modified content back to the QDF file
                    File.WriteAllText(qdfPath, content, Encoding.Latin1);

                    // Step 5: Validate the modified QDF before repacking to PDF
                    var validateCmd = $@"qpdf --check ""{qdfPath}""";
                    Log.Debug($"Validating modified QDF: {validateCmd}");
                    var validateExitCode = await CommonHelper.ExecuteCommandAsysnc(validateCmd);
                    
                    // Accepts 0 and 3. Any other code, including 1, leads to the original file
                    // being used.
                    if (validateExitCode == 0 || validateExitCode == 3)
                    {
                        // qpdf exit codes:
                        // 0 = fully successful (no warnings or errors)
                        // 3 = successful with warnings (is valid for processing)
                        // 2 = processing failed (truly invalid)
                        
                        if (validateExitCode == 3)
                        {
                            Log.Info("Modified QDF has recoverable warnings (exit code 3) but is valid for processing - this is normal for QDF files after text modifications.");
                        }
                        else
                        {
                            Log.Debug("Modified QDF passed validation without warnings.");
                        }

                        // Step 6: Repackage the QDF back to a standard PDF
                        var sanitizedPath = Path.Combine(directory, $"{baseName}_sanitized.pdf");
                        // Repacks into a new file, so the input path is never overwritten by this
                        // method.
                        var repackageCmd = $@"qpdf ""{qdfPath}"" ""{sanitizedPath}""";
                        Log.Debug($"Repackaging QDF to PDF: {repackageCmd}");
                        var repackageExitCode = await CommonHelper.ExecuteCommandAsysnc(repackageCmd);
                        
                        // qpdf exit code 3 during repackaging is normal and expected when QDF contains
                        // encoding mismatches between original fonts and modified content streams
                        if (repackageExitCode == 0 || repackageExitCode == 3)
                        {
                            // Linearize the sanitized PDF for web streaming (fast web view)
                            try
                            {
                                // Linearizing is optional: on a non-zero exit or an exception, the
                                // non-linearized sanitized file is still returned.
                                var linearizedPath = Path.Combine(directory, $"{baseName}_sanitized_linear.pdf");
                                var linearizeCmd = $@"qpdf --linearize ""{sanitizedPath}"" ""{linearizedPath}""";
                                var linearizeExitCode = await CommonHelper.ExecuteCommandAsysnc(linearizeCmd);
                                
                                if (linearizeExitCode == 0)
                                {
                                    // Delete and Move replace the sanitized file with the
                                    // linearized one, so the returned path is the same in both
                                    // cases.
                                    File.Delete(sanitizedPath);
                                    File.Move(linearizedPath, sanitizedPath);
                                    Log.Debug("Successfully linearized sanitized PDF");
                                }
                                else
                                {
                                    Log.Debug("Linearization failed, keeping non-linearized version");
                                }
                            }
                            catch (Exception linearizeEx)
                            {
                                Log.Debug($"Linearization step failed: {linearizeEx.Message}");
                            }

                            // Clean up intermediate QDF file
                            try
                            {
                                // Cleanup failures are swallowed so that a leftover QDF file
                                // cannot cancel a sanitized result.
                                File.Delete(qdfPath);
                            }
                            catch { /* Ignore cleanup errors */ }

                            if (repackageExitCode == 3)
                            {
                                Log.Info($"Created sanitized PDF with warnings: {Path.GetFileName(sanitizedPath)} (qpdf exit code 3 is normal for modified QDF content)");
                            }
                            else
                            {
                                Log.Info($"Created sanitized PDF: {Path.GetFileName(sanitizedPath)}");
                            }
                            
                            // The caller flattens this new file; nothing in this method deletes it
                            // later.
                            return sanitizedPath;
                        }
                        else
                        {
                            Log.Warn($"Failed to repackage QDF to PDF with serious errors (exit code: {repackageExitCode}). Using original file.");
                                                    try { File.Delete(qdfPath); } catch { }
                        return inputPdfPath;
                        }
                    }
                    else
                    {
                        Log.Warn($"Modified QDF failed validation with serious errors (exit code: {validateExitCode}). Using original file.");
                        try { File.Delete(qdfPath); } catch { }
                        return inputPdfPath;
                    }
                }
                else
                {
                    Log.Debug("No XFA margin sanitization needed - no margin-top/bottom found in styles");
                    // The untouched QDF expansion is discarded and the input path is used
                    // unchanged.
                    try { File.Delete(qdfPath); } catch { }
                    return inputPdfPath;
                }
            }
            catch (Exception ex)
            {
                // Any exception, from file I/O or from starting a process, is reduced to this log
                // entry, and the input path is returned.
                Log.Error($"Failed to sanitize XFA margins: {ex.Message}", ex);
                // Return the original path on any error to ensure processing continues
                return inputPdfPath;
            }
        }




    }
}
