/*
 * Writes a built volume's temporary output files into the DMS and stamps cross-reference text onto
 * PDF pages. The three save methods share one shape: open a DMS meta repository, resolve the
 * current or latest version of the target file, check it out, check in a temporary file from
 * _tmpPdfPath or _tmpPsPath at the step held in _version, then point a rendition property of
 * _targetVol at the result, persist it with UpdateDb and write an audit entry.
 * SaveVolumeToOutputFolder finds or creates a file by name in a folder and returns it.
 * SaveVolumeToOutputFile writes into a file it is given, and SavePostScript works from an output
 * file the DMS already holds, reading its parent folder or its current version.
 * CreateCrossReference draws on the PDF in _pdfDoc and records each stamped rectangle in a
 * caller-owned list, which IsCrossReferenceOverlap scans to keep new stamps from overlapping
 * earlier ones.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ServiceModel;
using System.Drawing;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic.Helper;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Office.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Region.Core.Base;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
using Unity;
using VELTATIA.TRS.Common.Office.Interface.Word;
using VELTATIA.TRS.Common.Win.IO;
using IAnnotation = VELTATIA.TRS.Common.PDF.Interface.IAnnotation;
using Path = System.IO.Path;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// This class provides functionality for publishing at the document level.
    /// IMPORTANT:  To publish a document (build output), one must call InArtSetup() before calling InArtLayout().
    /// InArtSetup() publishes all documents contained in a document group (a.k.a. Inart Shell), whereas PublishVolume()
    /// operates on a single document.
    /// </summary>
    public partial class VolumizedPublisher : Publisher, IDisposable
    {
        #region Methods
        /// <summary>
        /// Saves the previously created temporary pdf output file to the specified DmsFile location.
        /// Used for updating an existing output file that already exists in the DMS.
        /// </summary>
        /// <param name="outputFile">DmsFile object where the pdf will be saved.</param>
        private void SaveVolumeToOutputFile(DmsFile outputFile)
        {
            // The matching success message at the end is written only when no exception escapes,
            // because the outer catch rethrows.
            _logWriter.Write("Saving volume to output File. versioning will be applied to saved output where applicable.", MessageSeverity.Information);
            try
            {
                // The timer and the repository are both disposed by using blocks, so the
                // repository is released even when a DMS call throws and the outer catch rethrows.
                using (LogTimer timer = LogTimerFactory.DMSTimer(this.Log, MethodBase.GetCurrentMethod().Name))
                {
                    using (IDmsMetaRepository rep = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        // The passed object is not used directly; properties and check-out act on
                        // whatever version the DMS resolves as current or latest.
                        DmsFile curFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(outputFile);

                        //Set Properties.
                        IFileProperties propertySetter = GetFilePropertiesService.Invoke();

                        // Set the metadata before check out
                        try
                        {
                            // Use Common Dms Properties  
                            propertySetter.SetDmsProperties(_pubOptions.VolDMSProperties, curFile, _targetVol, null, _logWriter, _job);
                        }
                        catch (Exception extEx)
                        {
                            // A failure to set DMS properties is only logged as a warning, and the
                            // content check-in below still runs.
                            _logWriter.Write("Warning: DMS properties could not be applied to the output. Make sure the DMS supports all properties as DMS attributes.", extEx, MessageSeverity.Warning, "Warning: DMS properties could not be applied to the output. Make sure the DMS supports all properties as DMS attributes.");
                        }
                        // Check if there is contents overwrite
                        var priorDocCurFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(curFile);
                        // When the second lookup yields null, curFile keeps the object from the
                        // first lookup, so this step never swaps in a null.
                        if (priorDocCurFile != null)
                        {
                            // if no exception thrown, there is contents overwrite, then use this file to overwrite
                            curFile = priorDocCurFile;
                        }
                        // Check-out precedes check-in; the check-in uploads the file at
                        // _tmpPdfPath with the file's own content type and the version step from
                        // _version.
                        rep.FileCheckOut(curFile);
                        rep.FileCheckInWithPath(curFile, _tmpPdfPath, curFile.ContentType, _version);

                        // The file is resolved again after check-in, so the attribute mapping and
                        // the rendition lookup below use the object the DMS reports after the new
                        // content was stored.
                        curFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(curFile);

                        try
                        {
                            // With mapping on, attributes are written; with it off,
                            // ReSetAttributeMapping is called on the same file, a branch that
                            // SaveVolumeToOutputFolder does not have.
                            if (this._attributeMapping)
                            {
                                this.SetAttributeMapping(curFile, null, _targetVol);
                            }
                            else
                            {
                                this.ReSetAttributeMapping(curFile, null, _targetVol);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Mapping errors are swallowed after a warning, so the rendition
                            // reference and the audit entry are still written.
                            this._logWriter.Write("Warning: Error saving attribute changes.", ex, MessageSeverity.Warning, "Warning: Error saving attribute changes.");
                            // Fault Tolerant; Continue as if there was no mapping.  
                        }

                        //Save a reference to the output in Volume and update database.
                        DmsContent content = new DmsContent(curFile, curFile.ContentType);
                        // The rendition is found from the file together with its content type and
                        // becomes the volume's output reference.
                        IDmsRendition output = DmsRenditionService.GetByDmsContent(content);

                        _targetVol.OutputDmsRendition = output;

                        // The database update runs before the audit, so a failing audit call
                        // leaves the new reference stored and still raises through the outer
                        // catch.
                        _targetVol.UpdateDb();

                        // Template publications are audited with only the volume and publication
                        // names; other publications also pass the publication type, product and
                        // category names, read through the publication's type chain.
                        if (_targetVol.Publication.IsTemplate)
                        {
                            ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                              "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name));
                        }
                        else
                        {
                            ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                          "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name, _targetVol.Publication.PublicationType.Name,
                          _targetVol.Publication.PublicationType.Product.Name, _targetVol.Publication.PublicationType.Product.Category.Name));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The error text carries only the exception message; the bare throw below rethrows
                // the original exception with its stack trace intact.
                string exceptionMessage = string.Format("Error saving volume: {0}", ex.Message);
                _logWriter.Write(exceptionMessage, ex, MessageSeverity.Error, string.Empty);
                throw; //throw out of scope of project to inform of bigger problem.
            }
            // Reached only after every step above has completed.
            _logWriter.Write("Saving to Output File - Completed successfully.", MessageSeverity.Information);
        }

        /// <summary>
        /// Saves postscript file (if applicable) to Dms.
        /// </summary>
        /// <param name="outputFolder">The output folder.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="volName">Name of the volume.</param>
        private void SavePostScript(DmsFolder outputFolder, DmsFile outputFile, String volName)
        {
            // With no temporary printer file path set, the method returns at once, before opening
            // any DMS connection or writing any log entry.
            if (string.IsNullOrEmpty(_tmpPsPath))
            {
                return;
            }
            try
            {
                // Holds the warning text for the two rendition branches when the DMS driver cannot
                // take renditions.
                string _logMessage = null;

                using (LogTimer timer = LogTimerFactory.DMSTimer(this.Log, nameof(SavePostScript)))
                {
                    using (IDmsMetaRepository rep = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        _logWriter.Write("Saving PostScript", MessageSeverity.Information);
                        // The first content type the DMS volume maps to the "pdf" extension; it is
                        // used only in the branch where the temporary file itself ends in .pdf.
                        string postScriptType = rep.VolumeDosExt2ContentType(outputFolder.Volume, "pdf")[0];
                        // A local copy of _version, passed by ref to the two lookup helpers so
                        // they can change the step for this save without touching the field.
                        NextVersion ver = _version;
                        // The extension test is exact and case-sensitive: ".pdf" takes the
                        // PDF-plus-JDF branch, while ".PDF" or ".ps" falls through to the job
                        // ticket or PostScript branch.
                        if (Path.GetExtension(_tmpPsPath) == ".pdf")
                        {
                            // Cast with as, so parent is null when the DMS parent object is not a
                            // DmsFolder.
                            var parent = rep.ObjectGetParent(outputFile) as DmsFolder;
                            // The temporary PDF is checked into the file this helper returns; a
                            // second file for the JDF ticket is then found in the same parent
                            // folder.
                            DmsFile jdfFile = GetJDFFromOutputFolderWithPDF(parent, volName, ref ver, postScriptType);
                            DmsFile curFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(jdfFile);
                            rep.FileCheckOut(curFile);
                            rep.FileCheckInWithPath(curFile, _tmpPsPath, postScriptType, ver);
                            // This rewrites the field, not a local, so after this branch
                            // _tmpPsPath names the .jdf file with the same base name, for example
                            // vol.pdf becomes vol.jdf.
                            _tmpPsPath = Path.ChangeExtension(_tmpPsPath, ".jdf");
                            // The JDF content type is the first mapping the DMS volume has for the
                            // "jdf" extension.
                            var jdfContentType = rep.VolumeDosExt2ContentType(outputFolder.Volume, "jdf")[0];
                            // ver is passed by ref again, so any change the first helper call made
                            // carries into this lookup and check-in.
                            DmsFile pdfFile = GetJDFFromOutputFolderWithJDF(parent, volName, ref ver, jdfContentType);
                            curFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(pdfFile);
                            rep.FileCheckOut(curFile);
                            rep.FileCheckInWithPath(curFile, _tmpPsPath, jdfContentType, ver);

                            // The printer output reference points at the JDF content, not at the
                            // PDF checked in just above.
                            _targetVol.PrinterOutputDmsRendition = DmsRenditionService.GetByDmsContent(new DmsContent(curFile, jdfContentType));
                            _targetVol.UpdateDb();

                            // Same audit split as the PDF saves; every branch uses the same
                            // message key.
                            if (_targetVol.Publication.IsTemplate)
                            {
                                ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                                  "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name));
                            }
                            else
                            {
                                ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                              "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name, _targetVol.Publication.PublicationType.Name,
                              _targetVol.Publication.PublicationType.Product.Name, _targetVol.Publication.PublicationType.Product.Category.Name));
                            }
                        }
                        else if (_jobTicket != null && _jobTicket.Processor == "XPIF 1.0")
                        {
                            // Entered only for a job ticket whose Processor is exactly "XPIF 1.0";
                            // the temporary file is then stored as a rendition of the output file
                            // under the "job" content type.
                            var dmsName = GetServiceHelper.Invoke().DmsManager.GetDriverName(outputFile.DmsRepositoryName);
                            var dmsCaps =
                                 GetServiceHelper.Invoke().DmsManager.GetDriverServiceEndpoint(dmsName);

                            // The rendition is skipped with a warning when the driver's endpoint
                            // reports no support, except for the "File System" and "AmazonS3"
                            // drivers, which proceed regardless of that check.
                            if (!rep.CanSupportRendition(dmsCaps) &&
                                dmsName != "File System" &&
                                dmsName != "AmazonS3")
                            {
                                _logMessage = "The DMS \"{0}\" does not support renditions, postscript will not be uploaded.";
                                _logMessage = string.Format(_logMessage, dmsName);
                                _logWriter.Write(_logMessage, MessageSeverity.Warning, _logMessage);
                            }
                            else
                            {
                                // The rendition attaches to whatever version of the output file
                                // the DMS resolves as current or latest when this runs.
                                DmsFile curFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(outputFile);

                                string jobContentType = rep.VolumeDosExt2ContentType(
                                     outputFile.Volume,
                                    "job")[0];

                                // The temporary file is opened read-only with FileShare.Read and
                                // closed by the using block as soon as the rendition is created,
                                // before the database update.
                                using (FileStream source = new FileStream(
                                    _tmpPsPath,
                                    FileMode.Open,
                                    FileAccess.Read,
                                    FileShare.Read))
                                {
                                    // Unlike the check-ins, renditions are created with a fixed
                                    // minor version step, whatever _version holds.
                                    rep.FileCreateRenditionWithStream(
                                        curFile,
                                        source,
                                        NextVersion.Minor,
                                        new ContentType(jobContentType));
                                }

                                // The lookup uses the same job content type as the upload, so the
                                // stored reference matches the rendition just created.
                                _targetVol.PrinterOutputDmsRendition = DmsRenditionService.GetByDmsContent(new DmsContent(curFile, jobContentType));
                                _targetVol.UpdateDb();

                                if (_targetVol.Publication.IsTemplate)
                                {
                                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                                      "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name));
                                }
                                else
                                {
                                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                                  "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name, _targetVol.Publication.PublicationType.Name,
                                  _targetVol.Publication.PublicationType.Product.Name, _targetVol.Publication.PublicationType.Product.Category.Name));
                                }
                            }
                        }
                        else
                        {
                            // Default branch: any extension other than ".pdf" with a job ticket
                            // that is absent or not "XPIF 1.0" stores the file as a rendition
                            // under the "ps" content type, behind the same support check.
                            var dmsName = GetServiceHelper.Invoke().DmsManager.GetDriverName(outputFile.DmsRepositoryName);
                            var dmsSe = GetServiceHelper.Invoke().DmsManager.GetDriverServiceEndpoint(dmsName);

                            if (!rep.CanSupportRendition(dmsSe) &&
                              dmsName != "File System" &&
                              dmsName != "AmazonS3")
                            {
                                _logMessage = "The DMS \"{0}\" does not support renditions, postscript will not be uploaded.";
                                _logMessage = string.Format(_logMessage, dmsName);
                                _logWriter.Write(_logMessage, MessageSeverity.Warning, _logMessage);
                            }
                            else
                            {
                                DmsFile curFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(outputFile);

                                // The PostScript content type is the first mapping the output
                                // file's DMS volume has for the "ps" extension.
                                string psContentType = rep.VolumeDosExt2ContentType(
                                    outputFile.Volume,
                                    "ps")[0];

                                using (FileStream source = new FileStream(
                                    _tmpPsPath,
                                    FileMode.Open,
                                    FileAccess.Read,
                                    FileShare.Read))
                                {
                                    // Again a minor version step and a stream closed before the
                                    // database is touched.
                                    rep.FileCreateRenditionWithStream(
                                        curFile,
                                        source,
                                        NextVersion.Minor,
                                        new ContentType(psContentType));
                                }

                                // Records the PostScript rendition as the printer output,
                                // replacing any earlier reference on the volume.
                                _targetVol.PrinterOutputDmsRendition = DmsRenditionService.GetByDmsContent(new DmsContent(curFile, psContentType));
                                _targetVol.UpdateDb();

                                if (_targetVol.Publication.IsTemplate)
                                {
                                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                                      "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name));
                                }
                                else
                                {
                                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                                  "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name, _targetVol.Publication.PublicationType.Name,
                                  _targetVol.Publication.PublicationType.Product.Name, _targetVol.Publication.PublicationType.Product.Category.Name));
                                }
                            }
                        }
                        // Also reached after the unsupported-rendition warning, since that case
                        // does not throw.
                        _logWriter.Write("Saving PostScript completed.", MessageSeverity.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here go only to Log, and only when error logging is enabled, not to
                // _logWriter; the exception is then rethrown unchanged.
                if (this.Log.IsErrorEnabled)
                {
                    this.Log.Error(nameof(SavePostScript) + " threw exception: ", ex);
                }
                throw;
            }
        }
        /// <summary>
        /// Saves volume to output folder.
        /// </summary>
        /// <param name="outputFolder">The output folder.</param>
        /// <param name="volName">Name of the volume.</param>
        /// <returns>DmsFile.</returns>
        private DmsFile SaveVolumeToOutputFolder(DmsFolder outputFolder, String volName)
        {
            // Logs the start of the save into a folder.
            _logWriter.Write("Saving to an output folder - volume never saved previously, or changed.", MessageSeverity.Information);
            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(this.Log, MethodBase.GetCurrentMethod().Name))
                {
                    using (IDmsMetaRepository rep = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        // The PDF content type is the first one the folder's DMS volume maps to
                        // "pdf"; an empty result would throw here and surface through the catch.
                        string contType = rep.VolumeDosExt2ContentType(outputFolder.Volume, "pdf")[0];
                        // A local copy of _version, so the new-file rule below can lower the step
                        // for this save only.
                        NextVersion ver = _version;

                        //Create or Use existing file
                        DmsFile outFile = rep.FolderGetDmsFileFromPath(outputFolder, volName, contType);
                        DmsFile curFile= null;
                        // && binds tighter than ||, so a new file is created when none exists,
                        // when its native type differs from a non-empty _documentType, or when its
                        // content type differs; an empty _documentType never forces a new file on
                        // its own.
                        if (outFile == null || outFile.NativeType != _documentType && _documentType != string.Empty || outFile.ContentType != contType)
                        {
                            // A new file is created under the given name with version "1.0" and
                            // the native type from _documentType.
                            outFile = rep.FolderCreateFile(outputFolder, volName, contType, _documentType, "1.0");
                            var name = ServiceHelper.DmsManager.GetDriverName(outFile.Volume.DmsRepositoryName);
                            // For a new file the step stays Major only when the driver is
                            // SharePoint2013 (compared case-insensitively) and _version is Major;
                            // a File System driver with Major, or SharePoint2013 with Minor, both
                            // end up Minor.
                            if (string.Compare(name, "SharePoint2013", true) != 0 || ver != NextVersion.Major)
                                ver = NextVersion.Minor;
                            curFile = outFile;
                        }
                        else
                        {   
                            // An existing matching file is reused through its current or latest
                            // version, so the new content is added to its history.
                            curFile =GetPubDmsHelper.Invoke().GetCurrentOrLatest(outFile);
                        }

                        //Set Properties.
                        IFileProperties propertySetter = GetFilePropertiesService.Invoke();
                        // Set the metadata before check out
                        try
                        {
                            // Use Common Dms Properties   
                            propertySetter.SetDmsProperties(_pubOptions.VolDMSProperties, curFile, _targetVol, null, _logWriter, _job);
                        }
                        catch (Exception extEx)
                        {
                            // A failure to set properties is only a warning; the check-in below
                            // still runs.
                            _logWriter.Write("Warning: DMS properties could not be applied to the output. Make sure the DMS supports all properties as DMS attributes.", extEx, MessageSeverity.Warning, "Warning: DMS properties could not be applied to the output. Make sure the DMS supports all properties as DMS attributes.");
                        }
                        // Check if there is contents overwrite
                        var priorDocCurFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(curFile);
                        // A null second lookup leaves curFile as it was, whether newly created or
                        // reused.
                        if (priorDocCurFile != null)
                        {
                            // if no exception thrown, there is contents overwrite, then use this file to overwrite
                            curFile = priorDocCurFile;
                        }
                        rep.FileCheckOut(curFile);
                        // The check-in uses contType, the type used to find or create the file,
                        // rather than a type read from the file object.
                        rep.FileCheckInWithPath(curFile, _tmpPdfPath, contType, ver);


                        // After check-in the file is resolved again; a null result keeps the
                        // object from before the check-in.
                        var priorCurFile = GetPubDmsHelper.Invoke().GetCurrentOrLatest(curFile);
                        if (priorCurFile != null)
                        {
                            curFile = priorCurFile;
                        }

                        try
                        {
                            // There is no reset branch here: with mapping off, attributes on the
                            // file are left untouched.
                            if (this._attributeMapping)
                            {
                                this.SetAttributeMapping(curFile, null, _targetVol);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Mapping errors are logged and skipped, so the rendition reference
                            // and audit below are still written.
                            this._logWriter.Write("Warning: Error saving attribute changes.", ex, MessageSeverity.Warning, "Warning: Error saving attribute changes.");
                            // Fault Tolerant; Continue as if there was no mapping.
                        }

                        //Save a reference to the output in Volume and update database.
                        DmsContent content = new DmsContent(curFile, curFile.ContentType);
                        // The rendition is found from the resolved file and its content type.
                        IDmsRendition output = DmsRenditionService.GetByDmsContent(content);

                        _targetVol.OutputDmsRendition = output;
                        // Persists the new output reference before the audit entry is written.
                        _targetVol.UpdateDb();

                        // Same template and non-template audit split as in SaveVolumeToOutputFile.
                        if (_targetVol.Publication.IsTemplate)
                        {
                            ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                              "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name));
                        }
                        else
                        {
                            ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName, _targetVol.Publication.ID, AuditTrailRowType.Volume,
                          "AuditTrail.Volume.Modified.5", _targetVol.Name, _targetVol.Publication.Name, _targetVol.Publication.PublicationType.Name,
                          _targetVol.Publication.PublicationType.Product.Name, _targetVol.Publication.PublicationType.Product.Category.Name));
                        }

                        _logWriter.Write("Saving to Output Folder - Completed successfully.", MessageSeverity.Information);

                        // The caller receives the version resolved after check-in, not the object
                        // first found or created.
                        return curFile;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only when error logging is enabled, naming the method through reflection,
                // and then rethrows the original exception.
                if (this.Log.IsErrorEnabled)
                    this.Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", ex);
                throw;
                // NOTE: This will cause the _tmpPdfPath to be cleaned up by the Publish function that started the process.
            }
        }

        /// <summary>
        /// Gets the name of the sanitized volume for saving.
        /// </summary>
        /// <param name="outputLocation">The output location.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="PubException">Empty Volume Name</exception>
        private string GetSanitizedVolNameForSaving(DmsFolder outputLocation)
        {
            // Sanitize the name to ensure there are no invalid characters for the file system or the dms
            string retName = ReplaceInvalidDmsChars(_targetVol.Name, OutputFolder);

            // The check trims, but the returned name is not trimmed, so a name with leading or
            // trailing spaces is returned as is while an empty or all-whitespace result raises
            // PubException.
            if (retName.Trim() == string.Empty)
            {
                // The failure is logged at Information severity before the exception is thrown.
                this._logWriter.Write("After any invalid file system characters were replaced, the volume output name was empty.  Cannot Publish.", MessageSeverity.Information, "After any invalid file system characters were replaced, the volume output name was empty.  Cannot Publish.");
                // NOTE: This will cause the _tmpPdfPath to be cleaned up by the Publish function that started the process.
                throw new PubException("Empty Volume Name");
            }

            // Returns the name after invalid-character replacement against the OutputFolder
            // property.
            return retName;
        }

        /// <summary>
        /// Creates the cross reference.
        /// </summary>
        /// <param name="destCounter">The dest counter.</param>
        /// <param name="counter">The counter.</param>
        /// <param name="destPage">The dest page.</param>
        /// <param name="pdfAnnot">The PDF annot.</param>
        /// <param name="pdfPage">The PDF page.</param>
        /// <param name="superScriptIndex">Index of the super script.</param>
        /// <param name="prevCRRectangles">The previous cr rectangles.</param>
        private void CreateCrossReference(IPageCounter destCounter, IPageCounter counter, int destPage, IAnnotation pdfAnnot, IPage pdfPage, ref int superScriptIndex, ref ArrayList prevCRRectangles)
        {
            // A table destination produces no stamp unless table pages are counted; the check runs
            // before any text object is created.
            if (destCounter.PubNode is ITableNode && !_pubOptions.CountTablePage)
                return;

            int left, bottom, right, top;
            // Crop box edges feed the margin placement below: left and right for upright and
            // upside-down pages, top and bottom for the 90 and 270 cases.
            pdfPage.GetCropBox(out left, out bottom, out right, out top);
            IText xrefText = _pdfDoc.CreateNewText();
            // The same text object is reused for the margin reference and for both superscripts,
            // changing its size and text between stamps.
            xrefText.FontFamily = _targetPub.XrefFontFamily;

            // The format string is evaluated with destPage + 1, so a destPage of 4 reaches the
            // variables as 5.
            string what = PubVariableEvaluator.EvaluateVariables(_targetPub.XrefFormatString, destCounter, destPage + 1, _job, _targetPub, _logWriter);

            int xRefLeft, xRefTop, xRefRight, xRefBottom;
            pdfAnnot.GetRect(out xRefLeft, out xRefTop, out xRefRight, out xRefBottom);
            // Fetches the text lying under the annotation rectangle; in pattern mode this is the
            // text that gets rewritten.
            IText foundXRefText = pdfPage.GetText(xRefLeft, xRefTop, xRefRight, xRefBottom);
            // A non-empty XrefPattern selects in-line mode, rewriting existing text in place;
            // otherwise the reference is stamped beside the annotation in the margin.
            if (!string.IsNullOrEmpty(_targetPub.XrefPattern))
            {
                if (foundXRefText != null)
                {
                    string foundString = foundXRefText.Text;
                    // An ordinal search for the pattern; a pattern found anywhere in the text, not
                    // just at its start, counts.
                    int indexofPattern = foundString.IndexOf(_targetPub.XrefPattern);

                    if (indexofPattern != -1)
                    {
                        // Angles of Int32.MinValue or Int32.MaxValue are set to 0 before
                        // restamping; any other angle is kept.
                        if (foundXRefText.Angle == Int32.MinValue || foundXRefText.Angle == Int32.MaxValue)
                        {
                            foundXRefText.Angle = 0;
                        }

                        // Replacing the the Pattern with the what string and
                        // Update/Stamp it to the same location as initial PDF's position
                        string tobeStampedString = foundString.Replace(_targetPub.XrefPattern, what);
                        // The old text is removed first so the rewritten string does not sit over
                        // it; Replace changes every occurrence, so pattern "##" in "see ## and ##"
                        // with what "12" becomes "see 12 and 12".
                        pdfPage.RemoveText(xRefLeft, xRefTop, xRefRight, xRefBottom);
                        foundXRefText.Text = tobeStampedString;
                        // The rewritten text is stamped at the found text's own X and Y.
                        pdfPage.StampText(foundXRefText.X, foundXRefText.Y, 0, 0, foundXRefText);
                        pdfPage.Renew();
                    }
                    else
                    {
                        // Pattern missing from the found text: logged at Info level and nothing is
                        // stamped.
                        string message = "String for in-line stamping is not found";
                        Log.Info("Publisher: " + message);
                        _tLog.WriteTaskLog(ErrorType.Info, message, string.Empty);
                    }
                }
                else
                {
                    // No text under the annotation: logged as a warning and nothing is stamped.
                    string message = "The agent cannot find a string within the annotation area";
                    Log.Warn("Publisher: " + message);
                    _tLog.WriteTaskLog(ErrorType.Warning, message, string.Empty);
                }
            }
            else
            {
                // Margin stamping is skipped only when XRefNoStampIfInSameVol is on and both
                // counters' nodes have the same volume ID.
                if (!(_targetPub.PubOptions.XRefNoStampIfInSameVol && destCounter.PubNode.Volume.ID == counter.PubNode.Volume.ID))
                {
                    ConvertHelper helper = new ConvertHelper();
                    // Font size is scaled by 10000: the default 100000 matches an XrefFontSize of
                    // 10, "8.5" gives 85000, and a value that fails to convert keeps the default.
                    int size = 100000;
                    try
                    {
                        size = Convert.ToInt32(Math.Round(helper.ToDouble(_targetPub.XrefFontSize) * 10000));
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Handled Exception", ex);
                        //Ignore conversion errors
                    }

                    // XrefMargin is read as inches; a value that fails to convert keeps 0.5.
                    double overMargin = 0.5; //half an inch default
                    try
                    {
                        overMargin = helper.ToDouble(_targetPub.XrefMargin);
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Handled Exception", ex);
                        //Ignore conversion errors, use the default
                    }
                    // Width and height are read only after text and size are set, so they measure
                    // the final string.
                    xrefText.Text = what;
                    xrefText.FontSize = size;
                    int w = xrefText.Width;
                    int h = xrefText.Height;
                    int x = 0;
                    int y = 0;
                    int orient = pdfPage.Orientation;
                    // Converts inches to points at 72 per inch, scaled by 10000: the default 0.5
                    // gives 360000.
                    int over = Convert.ToInt32(overMargin * 72 * 10000);

                    // The text angle follows the page orientation, and the 90 and 270 cases place
                    // the reference from the crop box's top or bottom edge.
                    xrefText.Angle = orient;
                    if (orient == 90 || orient == 270)
                    {
                        // For 270 the anchor is x = xRefRight - h, y = top + over + w; for 90 it
                        // is x = xRefLeft + h, y = bottom - over - w, so with bottom 0, over
                        // 360000 and w 200000, y = -560000.
                        if (orient == 270)
                        {
                            x = xRefRight - h;
                            y = top + over + w;
                        }
                        else
                        {
                            x = xRefLeft + h;
                            y = bottom - over - w;
                        }
                        // In this branch the rectangle's X holds y and its Y holds x, so the loop
                        // below moves it by writing the new x into rec.Y.
                        Rectangle rec = new Rectangle(new Point(y, x), new Size(w, h));

                        // Each pass shifts by 75000 (7.5 × 10000), lowering x for 270 and raising
                        // it for 90; the list is finite and the shift goes one way, so the loop
                        // ends once the rectangle clears every stored one.
                        while (IsCrossReferenceOverlap(prevCRRectangles, rec))
                        {
                            if (orient == 270)
                                x = x - (int)(((double)7.5) * 10000);
                            else
                                x = x + (int)(((double)7.5) * 10000);
                            rec.Y = x;
                        }

                        // The accepted rectangle joins the caller's list, so later references
                        // stamped with the same list steer around it.
                        prevCRRectangles.Add(rec);
                        pdfPage.StampText(x, y, 0, 0, xrefText);
                        pdfPage.Renew();
                    }
                    else
                    {
                        // For 180 the anchor is y = xRefBottom + h, x = left + over + w; every
                        // other orientation, including 0, uses y = xRefTop - h, x = right - over -
                        // w, so right 6120000, over 360000 and w 200000 give x = 5560000.
                        if (orient == 180)
                        {
                            y = xRefBottom + h;
                            x = left + over + w;
                        }
                        else
                        {
                            y = xRefTop - h;
                            x = right - over - w;
                        }
                        Rectangle rec = new Rectangle(new Point(x, y), new Size(w, h));

                        // Overlaps shift y by 75000 per pass, adding for 180 and subtracting
                        // otherwise.
                        while (IsCrossReferenceOverlap(prevCRRectangles, rec))
                        {
                            if (orient == 180)
                                y = y + (int)(((double)7.5) * 10000);
                            else
                                y = y - (int)(((double)7.5) * 10000);
                            rec.Y = y;
                        }

                        prevCRRectangles.Add(rec);
                        pdfPage.StampText(x, y, 0, 0, xrefText);
                        pdfPage.Renew();
                    }

                    // Add superscript
                    // Stamp the Xref number in upper right corner.
                    if (_targetPub.PubOptions.XRefAddSuperScript)
                    {
                        // superScriptIndex is passed by ref, so numbering continues across calls;
                        // a caller starting at 0 gets 1 first.
                        superScriptIndex++;

                        // Half the reference size with integer division, so 100000 becomes 50000.
                        xrefText.FontSize = size / 2;
                        xrefText.Text = $"{ superScriptIndex }";
                        int w1 = xrefText.Width;
                        int h1 = xrefText.Height;
                        // Each case stamps the number twice, once at the annotation's corner and
                        // once beside the margin text, with offsets per orientation; the default
                        // case uses (xRefRight, xRefTop - h1/2) and (x - w1, y + h - h1/2).
                        switch (orient)
                        {
                            case 90:
                                pdfPage.StampText(xRefLeft + h1 / 2, xRefTop, 0, 0, xrefText);
                                pdfPage.Renew();
                                pdfPage.StampText(x - h + h1 / 2, y - w1, 0, 0, xrefText);
                                pdfPage.Renew();
                                break;
                            case 180:
                                pdfPage.StampText(xRefLeft, xRefBottom + h1 / 2, 0, 0, xrefText);
                                pdfPage.Renew();
                                pdfPage.StampText(x + w1, y - h + h1 / 2, 0, 0, xrefText);
                                pdfPage.Renew();
                                break;
                            case 270:
                                pdfPage.StampText(xRefRight - h1 / 2, xRefBottom, 0, 0, xrefText);
                                pdfPage.Renew();
                                pdfPage.StampText(x + h - h1 / 2, y + w1, 0, 0, xrefText);
                                pdfPage.Renew();
                                break;
                            default:
                                pdfPage.StampText(xRefRight, xRefTop - h1 / 2, 0, 0, xrefText);
                                pdfPage.Renew();
                                pdfPage.StampText(x - w1, y + h - h1 / 2, 0, 0, xrefText);
                                pdfPage.Renew();
                                break;
                        }
                        // XREF text angle set back to original angle
                        xrefText.Angle = 0;
                    }
                }
            }
        }

        /// <summary>
        /// This method prevents cross reference overlaping
        /// (becoming new cross reference overlaps previous cross reference,
        /// than move cross reference to prevent overlap)
        /// </summary>
        /// <param name="prevCRRectangles"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        protected bool IsCrossReferenceOverlap(ArrayList prevCRRectangles, Rectangle rec)
        {
            // Scans every stored rectangle in turn, and an empty list returns false; foreach casts
            // each element to Rectangle, so an element of any other type throws
            // InvalidCastException.
            foreach (Rectangle rect in prevCRRectangles)
            {
                // Rectangle.IntersectsWith compares strictly, so rectangles that only share an
                // edge do not count as overlapping and may sit flush against each other.
                if (rect.IntersectsWith(rec))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
