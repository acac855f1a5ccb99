/*
 * Finishes one volume of a publication split into volumes. It rewrites link annotations on each
 * page, adds bookmarks that go back to tables of contents held in other volume files, and copies
 * named destinations onto publication pages. It resolves volume output names, caching them per
 * volume ID. It writes the assembled PDF to a temporary file. It finds or creates the DMS output
 * and "-jdf" files, and can check the temporary PDF in through the FDK web service.
 * SaveTempVolumeOutput releases _pdfDoc, so the link, bookmark and destination steps have to run
 * before it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Pub.Region.Core.Base;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;
using IBookmark = VELTATIA.TRS.Common.PDF.Interface.IBookmark;
using IAnnotation = VELTATIA.TRS.Common.PDF.Interface.IAnnotation;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for VolumizedPublisher.
    /// </summary>
    public partial class VolumizedPublisher : Publisher, IDisposable
    {
        #region Methods

        #region Private

        /// <summary>
        /// Finds the page counter that holds curPage in the target volume; if there is none, the
        /// page is left as it is. Each Link annotation from GetSortedAnnotations is marked and then
        /// handled according to the first hash key it carries, in this order: NodeID, WebLink,
        /// ExternalLocation, None, and otherwise ReconcileLinks. Only the NodeID path can mark a
        /// link as bad before the duplicate check runs. When one annotation fails, the error is
        /// logged and the loop moves on to the next annotation.
        /// </summary>
        private void ApplyLinkDestinations(IPage pdfPage, int curPage)
        {
            var counter = _counterMap.FindCounterWithPageNum(curPage, _targetVol);
            if (counter == null)
                return;

            // linkCnt and the lists are passed by ref to CreatePubLinkDestination and
            // CheckLinkRectanges, which fill them in. After the loop, only existingLinks is used
            // to remove annotations from the page.
            var linkCnt = 0;
            var annotsToRemove = new ArrayList();
            var existingLinks = new ArrayList();
            var toBeRemoveLinks = new ArrayList();

            var arrAnnots = GetSortedAnnotations(pdfPage);

            Log.Debug($"Applying link destinations: node name {counter.PubNode.Name} on page {curPage}");
            
            
            // Annotations whose subtype is not "Link" are skipped here. They still take part in
            // the cleanup loop at the end.
            foreach (IAnnotation pdfAnnot in arrAnnots)
            {
                // Don't try any others if it's not a link
                if (pdfAnnot.SubType != "Link")
                    continue;
                
                // If anything in this block throws, the failure is logged with a 1-based page
                // number and that annotation is not colored. It is removed later only if a handler
                // had already added it to existingLinks.
                try
                {
                    // Don't bother if we've already seen this annotation previously
                    if (pdfAnnot.HashKeyExist("processed"))
                        continue;
                    
                    /* Due to caching the pdf annotation hash keys, and to combat the problem
                     * that will arise later of a "processed" key already existing in the hash, 
                     * we will set "processed" True here before any other actions.  That way,
                     * the hash key will exist and will be set to true.  We'll remove the key
                     * in any case at the end of processing anyway. */
                    pdfAnnot.PutHashValue("processed", "true");

                    // Only the NodeID handler returns a result. The other handlers leave badLink
                    // false, so their links always go on to the duplicate check.
                    var badLink = false;
                    
                    if (pdfAnnot.HashKeyExist("NodeID"))
                        badLink = CreatePubLinkDestination(_pdfDoc, pdfPage, pdfAnnot, counter, curPage, ref existingLinks, ref annotsToRemove, ref linkCnt);
                    else if (pdfAnnot.HashKeyExist("WebLink"))
                        ApplyWebLinkDestination(_pdfDoc, pdfAnnot);
                    else if (pdfAnnot.HashKeyExist("ExternalLocation"))
                        ApplyExternalLinkDestination(_pdfDoc, pdfAnnot);
                    else if (pdfAnnot.HashKeyExist("None"))
                        ApplyNoneLinkDestination(_pdfDoc, pdfAnnot, counter, curPage);
                    else
                        ReconcileLinks(pdfPage, counter, pdfAnnot, curPage);


                    /* The check for duplicate links is very simplistic.  We only check for duplicates from
                     * link annotations created on the volume the target volume came from.  The reason we
                     * wait to check to remove duplicates is because we need the name of the document the
                     * link annotation is linking to. */
                    if (!badLink && new ConfigRetrievalHelper().GetBooleanConfig("Publish.RemoveDuplicateLinks", true))
                    {
                        // The duplicate check runs only when the configuration key is true, and it
                        // defaults to true when the key is not set. A link found to be a duplicate
                        // is treated the same as a bad one.
                        badLink = CheckLinkRectanges(pdfAnnot, ref existingLinks, ref toBeRemoveLinks);
                    }

                    // Bad or duplicate links are skipped before coloring because they are about to
                    // be removed.
                    if (badLink) continue;
                    try 
                    {
                        // A coloring failure has its own catch, so the link stays in place and
                        // only the color change is lost.
                        SetLinkTextColor(pdfPage, pdfAnnot);
                    }
                    catch (Exception ex)
                    {
                        string errMsg = "Unable to set the link color for a link on page {0} of node \"{1}\".";
                        // curPage is zero-based, so the message adds one; for example, curPage 0
                        // is reported as page 1.
                        errMsg = string.Format(errMsg, curPage + 1, counter.PubNode.Name);
                        _logWriter.Write(
                            errMsg,
                            ex,
                            MessageSeverity.Error,
                            errMsg);
                    }
                }
                catch (Exception ex)
                {
                    string errMsg = "Publisher: Reconcile link failed for a link at page #{0} for node \"{1}\".";
                    errMsg = string.Format(errMsg, curPage + 1, counter.PubNode.Name);
                    _logWriter.Write(
                        errMsg,
                        ex,
                        MessageSeverity.Error,
                        errMsg);
                }
            }

            // existingLinks is the removal list of both checks above (bad links and duplicates),
            // so it is what gets removed here. The annotations are not released at this point
            // because they are released in the loop below.
            RemoveAnnotations(existingLinks, pdfPage, false);

            // Runs over every entry in arrAnnots, links or not, and including those just removed
            // from the page. This means each annotation is released exactly once, here.
            for (var i = 0; i < arrAnnots.Count; i++)
            {
                // Loop through and remove the notes that we have temporarily set and release them
                var curAnnot = arrAnnots[i] as IAnnotation;
                curAnnot.RemoveHashKey("processed");
                ReleasePdfAnnotation(ref curAnnot);
            }
        }

        /// <summary>
        /// Removes every IAnnotation in the list from the page; entries of any other type are
        /// skipped by OfType. releaseAnnotation lets a caller that releases the annotations itself,
        /// as ApplyLinkDestinations does, avoid releasing them twice.
        /// </summary>
        private void RemoveAnnotations(ArrayList annotsToRemove, IPage pdfPage, bool releaseAnnotation)
        {
            foreach (var t in annotsToRemove.OfType<IAnnotation>().OrderByDescending(a => a.AnnotationIndex))
            {
                try
                {
                    var curAnnot = t;
                    // Removal is by the stored AnnotationIndex, from the highest down, so no
                    // removal shifts an index still to be used. A failure is logged and the next
                    // annotation is still processed.
                    pdfPage.RemoveAnnotation(curAnnot.AnnotationIndex);
                    if (releaseAnnotation)
                    {
                        ReleasePdfAnnotation(ref curAnnot);
                    }
                }
                catch (Exception ex)
                {
                    _logWriter.Write(
                        "Publisher: Couldn't remove annotation.",
                        ex,
                        MessageSeverity.Error,
                        "Publisher: Couldn't remove annotation.");
                }
            }
        }

        /// <summary>
        /// Adds at most two children under root: one that opens the overall table of contents and
        /// one that opens the table of contents of the start node's module. Each is added only when
        /// its option is on and the target counter sits in a different volume. Both use a GoToR
        /// action to page 0 of the counter, converted to a publication page, in the file named by
        /// the sanitized volume name plus ".pdf".
        /// </summary>
        private void CreateAutoReturnBookmarks(ref IBookmark root)
        {
            if (_targetPub.PubOptions.AutoReturnOverallTOC)
            {
                var arrTnOverallTOC =
                    _targetPub.GetTableNodesWithTypes(TableType.Preamble, TableContentType.Toc);
                if (arrTnOverallTOC != null && arrTnOverallTOC.Length != 0)
                {
                    // If several preamble TOC table nodes exist, only the first one is used.
                    var overallTOC = arrTnOverallTOC[0];
                    var counter = _counterMap[overallTOC.ID];
                    if (counter != null)
                    {
                        // A TOC in this same volume gets no bookmark, because GoToR opens a
                        // different file.
                        if (_targetVol.ID != counter.PubNode.Volume.ID)
                        {
                            IBookmark Global = root.AddNewChild(overallTOC.Name);

                            // The destination uses left and top of 0 and the full paper width and
                            // height, together with the publisher's link fit type and zoom.
                            Global.Action =
                                _pdfDoc.CreateActionByPage("GoToR",
                                                           ConvertDest2PubPage(counter, 0),
                                                           _linkFitType,
                                                           0,
                                                           0,
                                                           _paperWidth,
                                                           _paperHeight,
                                                           _linkZoom,
                                                           GetSanitizedVolumeNameForPageCounter(counter) +
                                                           ".pdf",
                                                           0);
                        }
                    }
                }
            }

            // This branch does not depend on the overall TOC branch. Its early returns only skip
            // the module bookmark, since the overall bookmark has already been added by then.
            if (_targetPub.PubOptions.AutoReturnModuleTOC)
            {
                IPubNode pnModule = _targetVol.StartNode.ModuleNode;
                if (pnModule == null)
                    return;
                var tnModuleTOC = pnModule.GetTableNode(TableContentType.Toc);
                if (tnModuleTOC == null)
                    return;
                var counter = _counterMap[tnModuleTOC.ID];
                if (counter == null)
                    return;
                if (_targetVol.ID != counter.PubNode.Volume.ID)
                {
                    IBookmark Parent = root.AddNewChild(tnModuleTOC.Name);

                    Parent.Action =
                        _pdfDoc.CreateActionByPage("GoToR",
                                                   ConvertDest2PubPage(counter, 0),
                                                   _linkFitType,
                                                   0,
                                                   0,
                                                   _paperWidth,
                                                   _paperHeight,
                                                   _linkZoom,
                                                   GetSanitizedVolumeNameForPageCounter(counter) + ".pdf",
                                                   0);
                }
            }
        }

        /// <summary>
        /// Copies the named destinations of a source document into the output document, keeping
        /// only those whose page falls inside this counter. Their pages are mapped to publication
        /// pages and their names are rebuilt from the node and the original name. Coordinates, zoom
        /// and action type are copied unchanged.
        /// </summary>
        private void AddNamedDestinationsToOutput(IPageCounter counter, ref IDocument doc)
        {
            var exceptionLogged = false;
            for (var i = 0; i < doc.NamedDestinationCount; i++)
            {
                INamedDestination orgDest = null;
                INamedDestination newDest = null;
                try
                {
                    orgDest = doc.GetNamedDestination(i);
                    if (DestinationIsInCounter(orgDest.Page, counter))
                    {
                        var newPage = ConvertDest2PubPage(counter, orgDest.Page);
                        var name = GetNewNamedDestinationName(counter.PubNode, orgDest.Name);
                        var left = orgDest.ActionLeftCoord;
                        var right = orgDest.ActionRightCoord;
                        var top = orgDest.ActionTopCoord;
                        var bottom = orgDest.ActionBottomCoord;
                        var zoom = orgDest.ActionZoom;
                        var destType = orgDest.ActionType;
                        // The returned object is kept only so the finally block can release it.
                        newDest = _pdfDoc.AddNamedDestination(name, newPage, destType, left, right, top, bottom, zoom, true);
                    }
                }
                catch (Exception ex)
                {
                    // Only the first failure in each call is logged. Any later failures for the
                    // same node are skipped without a message, and the loop continues.
                    if (!exceptionLogged)
                    {
                        var exMsg = @"There was an error retrieving/creating named destinations for node ""{0}"".  All or some of this node's named destinations might be missing from the resulting volume.";
                        exMsg = string.Format(exMsg, counter.PubNode.Name);
                        _logWriter.Write(
                            exMsg,
                            ex,
                            MessageSeverity.Error,
                            exMsg);
                        exceptionLogged = true;
                    }
                }
                finally
                {
                    // Both destinations are released even after a failure. newDest stays null for
                    // destinations that were skipped.
                    ReleaseNamedDestination(ref orgDest);
                    ReleaseNamedDestination(ref newDest);
                }
            }
        }

        /// <summary>
        /// Returns a file name for the counter's volume, checking in this order. If the node,
        /// volume or volume name is missing, it returns the invalid-path replacement character.
        /// Next it returns a cached name for the volume ID. If no DMS output folder can be found,
        /// it returns the raw volume name. Otherwise it returns the name with characters the folder
        /// rejects replaced, falling back to the raw name if that result is empty. Only sanitized
        /// names are cached.
        /// </summary>
        public string GetSanitizedVolumeNameForPageCounter(IPageCounter counter)
        {
            IVolume refVolume = null;
            try
            {
                if (_volumeOutputNameLookup != null)
                {
                    Log.Debug("THIS METHOD WAS NOT CALLED CORRECTLY! SHOULD ONLY BE USED BY VOLUMIZED PUBLISHER!");
                }
                var pubNode = counter.PubNode;
                if (pubNode == null) return _invalidPathReplacementChar.ToString();

                refVolume = pubNode.Volume;
                if (refVolume == null
                    || refVolume.Name == null) return _invalidPathReplacementChar.ToString();
            
                if (_volumeOutputNameLookup != null && _volumeOutputNameLookup.ContainsKey(refVolume.ID))
                {
                    return _volumeOutputNameLookup[refVolume.ID] as string;
                }
                
                DmsFolder dmsFolder = null;
                // An output location set on the volume is used ahead of the publication's output
                // location.
                if (!string.IsNullOrEmpty(refVolume.OutputLocation))
                {
                    dmsFolder = GetPubDmsHelper.Invoke().GetUserMappingDmsFolder(_job, refVolume.OutputLocation);
                }
                else if (_targetPub?.OutPutLocation != null && _targetPub.OutPutLocation.Length > 0)
                {
                    dmsFolder = GetPubDmsHelper.Invoke()
                        .GetUserMappingDmsFolder(_job, _targetPub.OutPutLocation);
                }
                if (dmsFolder == null) return refVolume.Name;
                var sanitized = ReplaceInvalidDmsChars(refVolume.Name, dmsFolder);
                if (StringHelper.IsNullOrEmpty(sanitized, false)) return refVolume.Name;
                // Caching the result lets later links and bookmarks to the same volume skip the
                // DMS folder lookup.
                _volumeOutputNameLookup.Add(refVolume.ID, sanitized);
                return sanitized;
            }
            catch (Exception ex)
            {
                // No exception leaves this method. The caller gets the raw volume name if it was
                // found, or the replacement character otherwise.
                var exMsg =
                    "There was an error trying to get a volume's output name for linking/bookmarking.  There may be a problem with resolution to an external volume.";
                var exHandleMsg =
                    "There was an error getting the sanitized volume name for the given page counter.  We will try to return the original volume name if the volume was found, else we will return the invalid character replacement as the volume name.";
                
                if (refVolume != null && refVolume.Name != null)
                {
                    var append =
                        " The volume that couldn't be resolved was " + refVolume.Name + ".";
                    exHandleMsg += append;
                    exMsg += append;
                    _logWriter.Write(
                        exHandleMsg,
                        ex,
                        MessageSeverity.Error,
                        exMsg);
                    return refVolume.Name;
                }
                _logWriter.Write(
                    exHandleMsg,
                    ex,
                    MessageSeverity.Error,
                    exMsg);
                return _invalidPathReplacementChar.ToString();
            }
        }

        /// <summary>
        /// Returns the volume's recorded output rendition file only if it still fits the requested
        /// location and name; otherwise it returns null. With no recorded rendition the result is
        /// null. For files that go through IsMidasIntegration, only the parent path is checked.
        /// Exceptions are logged and rethrown.
        /// </summary>
        protected DmsFile GetOutputFile(DmsFolder outputFolder, ArrayList allFolders, string volName)
        {
            DmsFile outputFile = null;
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetOutputFile"))
                {
                    using (var meta = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        if (_targetVol.OutputDmsRendition != null)
                        {
                            outputFile =
                                GetPubDmsHelper.Invoke()
                                    .GetUserMappingDmsFile(_job, _targetVol.OutputDmsRendition);
                            if (IsMidasIntegration(outputFile))
                            {
                                var filesParent = meta.ObjectGetParent(outputFile);

                                // This path comparison is exact and case-sensitive, unlike the
                                // comparisons in the general branch below.
                                return filesParent.FullPath != _targetVol.OutputLocation ? null : outputFile;
                            }
                        }

                        if (outputFile != null)
                        {
                            Log.Debug(outputFile.Volume.Name);
                            Log.Debug(
                                GetServiceHelper.Invoke().DmsManager.GetDriverName(outputFile.DmsRepositoryName));
                            Log.Debug(outputFile.Name);
                            Log.Debug(outputFile.NativeType);

                            // Repository driver names and the file name compared with volName must
                            // match, ignoring case. When _documentType is set, the native type
                            // must match it exactly, including case. Any mismatch returns null.
                            if (string.Compare(outputFile.Volume.Name, outputFile.Volume.Name, StringComparison.OrdinalIgnoreCase) != 0
                                || string.Compare(
                                    GetServiceHelper.Invoke().DmsManager.GetDriverName(outputFile.DmsRepositoryName),
                                    GetServiceHelper.Invoke().DmsManager.GetDriverName(outputFolder.DmsRepositoryName),
                                    StringComparison.OrdinalIgnoreCase) != 0
                                || string.Compare(outputFile.Name, volName, StringComparison.OrdinalIgnoreCase) != 0
                                || (!StringHelper.IsNullOrEmpty(_documentType, true)
                                    && string.Compare(outputFile.NativeType, _documentType) != 0))
                                return null;
                            var curParent = meta.ObjectGetParent(outputFile);
                            // allFolders is read from the end, so its last entry must be the
                            // file's immediate parent. For example, ["A","B"] means the file has
                            // to sit in outputFolder/A/B: the parent is compared with "B", then
                            // its parent with "A", and the folder left after that must be
                            // outputFolder.
                            for (var i = allFolders.Count - 1; i >= 0; i--)
                            {
                                if (string.Compare(curParent.Name, allFolders[i].ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                                    return null;
                                curParent = meta.ObjectGetParent(curParent);
                            }
                            if (string.Compare(curParent.FullPath, outputFolder.FullPath, StringComparison.OrdinalIgnoreCase) != 0)
                                return null;
                        }
                        return outputFile;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("GetOutputFile threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Looks for volName + "-jdf" and then volName + "-jdf.pdf" with the given content type. If
        /// neither is found, or the content type differs, it creates volName + "-jdf" at version
        /// "1.0".
        /// </summary>
        private DmsFile GetJDFFromOutputFolderWithPDF(DmsFolder outputFolder, string volName, ref NextVersion nextVersion, string contentType)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetJDFFromOutputFolderWithPDF"))
                {
                    using (var meta = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        var jdfModel = meta.FolderGetDmsFileFromPath(outputFolder, volName + "-jdf", contentType) ?? meta.FolderGetDmsFileFromPath(outputFolder, volName + "-jdf.pdf", contentType);
                        if (jdfModel == null || jdfModel.ContentType != contentType)
                        {
                            jdfModel = meta.FolderCreateFile(outputFolder, volName + "-jdf", contentType, string.Empty, "1.0");
                            // A new file forces a major version unless the caller already asked
                            // for a minor one; any other incoming value becomes Major.
                            if (nextVersion != NextVersion.Minor)
                                nextVersion = NextVersion.Major;
                        }
                        return jdfModel;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetJDFFromOutputFolderWithPDF threw exception: ", ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Works like GetJDFFromOutputFolderWithPDF, except that the second name it tries ends in
        /// "-jdf.jdf".
        /// </summary>
        private DmsFile GetJDFFromOutputFolderWithJDF(DmsFolder outputFolder, string volName, ref NextVersion nextVersion, string contentType)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetJDFFromOutputFolderWithJDF"))
                {
                    using (var meta = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        var jdfModel = meta.FolderGetDmsFileFromPath(outputFolder, volName + "-jdf", contentType) ?? meta.FolderGetDmsFileFromPath(outputFolder, volName + "-jdf.jdf", contentType);
                        if (jdfModel == null || jdfModel.ContentType != contentType)
                        {
                            jdfModel = meta.FolderCreateFile(outputFolder, volName + "-jdf", contentType, string.Empty, "1.0");

                            if (nextVersion != NextVersion.Minor)
                                nextVersion = NextVersion.Major;
                        }
                        return jdfModel;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetJDFFromOutputFolderWithJDF threw exception: ", ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Writes _pdfDoc to a new temporary file using the configured PDF version and
        /// linearization, after first setting the initial view and document properties. The path is
        /// kept in _tmpPdfPath for the upload step.
        /// </summary>
        private void SaveTempVolumeOutput()
        {
            _tmpPdfPath = GetTempFileNameForPubAgent();

            // Determine the major binary version
            int majorVersion, minorVersion;
            bool linearize;
            GetOutputOptions(out majorVersion, out minorVersion, out linearize);

            // The version setting in document has precedence over the major-minor composite setting
            if (!string.IsNullOrEmpty(_targetVol.OutputPDFVersion))
            {
                // A version given as text on the volume replaces both numbers taken from the
                // options.
                GetVolumeOutputVersion(ref majorVersion, ref minorVersion);
            }

            // The initial view and metadata have to be applied before the save so that they end up
            // in the written file.
            SetPdfInitialView(_pdfDoc);

            var svcFileProperties = GetFilePropertiesService.Invoke();

            //Set PDF Metadata
            svcFileProperties.SetPdfProperties(
                _pubOptions.VolPDFProperties,
                _pdfDoc);

            // Perform the actual write
            try
            {
                // If the linearized save fails, the document is saved again at the same version
                // without linearization. A failure of that second save is not caught here.
                _pdfDoc.SaveExLinearize(_tmpPdfPath, majorVersion, minorVersion, linearize);
            }
            catch (Exception ex)
            {
                var msg = "Error saving volume document before uploading, trying without linearization.";
                _logWriter.Write(msg, ex, MessageSeverity.Informational, msg,
                    "ERROR ON SAVING LINEARIZED");
                _pdfDoc.SaveExVersion(_tmpPdfPath, majorVersion, minorVersion);
                msg = "Saving non-linearized successful.";
                _logWriter.Write(msg, MessageSeverity.Informational, msg);
            }
            // After this call _pdfDoc is closed and released, so no further edits to the document
            // are possible.
            CloseAndReleasePdfDocument(ref _pdfDoc);
        }

        /// <summary>
        /// Parses text of the form "major.minor"; for example, "1.7" gives 1 and 7. Any parse error
        /// is swallowed. Because the ref values are assigned one at a time, "1.x" sets major to 1
        /// but leaves minor at its earlier value, and text with no dot changes neither.
        /// </summary>
        private void GetVolumeOutputVersion(ref int majorVersion, ref int minorVersion)
        {
            try
            {
                var provider = _targetVol.OutputPDFVersion;
                var idx = provider.IndexOf(".", StringComparison.Ordinal);
                majorVersion = Convert.ToInt32(provider.Substring(0, idx));
                minorVersion = Convert.ToInt32(provider.Substring(idx + 1));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing if the Preferences configuration entry is missing; its string value is used
        /// as the endpoint URL. The steps are: move to the LATEST version, check it out, check in
        /// the temporary PDF as a new version, record the new rendition on the volume, write an
        /// audit entry, and link the volume to each source document. A failed checkout is only
        /// logged at debug level.
        /// </summary>
        private void SaveForMidasIntegration(DmsFile outputFile)
        {
            _logWriter.Write("Saving for Midas Integration", MessageSeverity.Informational, "");
            var midasIntegration = GetConfigService.Invoke().GetConfig(
                "Preferences", "FirstDocWebService");
            if (midasIntegration == null)
                return;

            var binding = new BasicHttpBinding();
            var endpoint = new EndpointAddress(midasIntegration.StringValue);
            var client = new FdkwsPortClient(binding, endpoint);
            var credentials = new FdkServiceCredentials();
            using (LogTimerFactory.DMSTimer(Log, "SaveForMidasIntegration"))
            {
                using (var meta = GetServiceHelper.Invoke().GetDmsMetaRepository())
                {
                    credentials.docbase = outputFile.Volume.Name;
                    credentials.userName = outputFile.Volume.LogOnName;
                    credentials.domain = string.Empty;
                    // A fresh login ticket is fetched again before the checkout is cancelled and
                    // before each relation call.
                    credentials.password = meta.VolumeGetLoginTicket(outputFile.Volume);

                    try
                    {
                        // Use the latest version of the file
                        outputFile = meta.FileGetFileVersionLabel(outputFile, "LATEST");

                        try
                        {
                            client.FdkCheckout(
                                    outputFile.NativeObjectID,
                                    false,
                                    credentials,
                                    new FdkParam[] { });
                        }
                        catch (Exception ex)
                        {
                            var msg = string.Format("Checkout Failed for file {0}. \n {1}", outputFile.FullPath, ex.Message);
                            Log.Debug(msg, ex);
                        }

                        // The format is the first content type the volume returns for the "pdf"
                        // extension.
                        var guessedMimeType = meta.VolumeDosExt2ContentType(outputFile.Volume, "pdf");
                        var pdfContentData = new FdkContentData
                        {
                            extension = "pdf",
                            mimeType = "application/pdf",
                            format = guessedMimeType[0],
                            isRendition = false,
                            objectId = outputFile.NativeObjectID
                        };

                        try
                        {
                            client.FdkCheckinMtom(
                                outputFile.NativeObjectID,
                                FdkCheckinVersion.FDK_CHECKIN_VERSION_NEW,
                                "Checked in by Publisher",
                                false,
                                null,
                                File.ReadAllBytes(_tmpPdfPath),
                                pdfContentData,
                                credentials,
                                new FdkParam[] { });

                            // Reselect the output file
                            outputFile = meta.FileGetFileVersionLabel(outputFile, "LATEST");

                            var dmsContent = new DmsContent(outputFile, outputFile.ContentType);
                            var outRendition = DmsRenditionService.GetByDmsContent(dmsContent);
                            _targetVol.OutputDmsRendition = outRendition;
                            _targetVol.UpdateDb();

                            // Template publications pass only the volume and publication names.
                            // Other publications also pass their type, product and category names.
                            if (_targetVol.Publication.IsTemplate)
                            {
                                ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName,
                                   _targetVol.Publication.ID,
                                   8,
                                   "AuditTrail.Volume.Modified.5",
                                   new[]
                                               {
                                                   _targetVol.Name,
                                                   _targetVol.Publication.Name
                                               }));
                            }
                            else
                            {
                                ServiceHelper.AuditTrailService.Audit(new TrsHistory(_job.UserName,
                                    _targetVol.Publication.ID,
                                    8,
                                    "AuditTrail.Volume.Modified.5",
                                    new[]
                                                {
                                                    _targetVol.Name,
                                                    _targetVol.Publication.Name,
                                                    _targetVol.Publication.PublicationType.Name,
                                                    _targetVol.Publication.PublicationType.Product.Name,
                                                    _targetVol.Publication.PublicationType.Product.Category.Name
                                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            var msg = string.Format("Checkin failed for file {0}. \n {1}", outputFile.FullPath, ex.Message);
                            Log.Debug(msg, ex);

                            //Cancel the checkout..
                            credentials.password = meta.VolumeGetLoginTicket(outputFile.Volume);
                            // A failed checkin cancels the checkout and the error is passed on to
                            // the caller.
                            client.FdkCancelCheckout(
                                outputFile.NativeObjectID,
                                credentials,
                                new FdkParam[] { });
                            throw;
                        }

                        //sync the new file with attrs:
                        foreach (var counter in _counterMap.Values)
                        {
                            // Relations are created only for document nodes that have a DMS file
                            // in a repository whose driver name equals the literal checked here.
                            if (counter.PubNode is IDocumentNode
                                && counter.DmsFile != null
                                && ServiceHelper.DmsManager.GetDriverName(counter.DmsFile.DmsRepositoryName).Equals("Documentum"))
                            {
                                //create relationship between the output volume and each document
                                credentials.password = meta.VolumeGetLoginTicket(outputFile.Volume);
                                // The relation type comes from the output file's volume. The
                                // relation goes from the output file to each source document.
                                var relation = meta.VolumeGetRelation(outputFile.Volume);
                                client.FdkCreateRelation(outputFile.NativeObjectID, relation, counter.DmsFile.NativeObjectID, credentials, new FdkParam[] { });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from checkin, cancelling the checkout or creating relations are
                        // logged here and rethrown to the caller.
                        if (Log.IsErrorEnabled) Log.Error("SaveForMidasIntegration threw exception: ", ex);
                        throw;
                    }
                }
            }
        }

        #endregion

        #endregion Methods
    }
}
