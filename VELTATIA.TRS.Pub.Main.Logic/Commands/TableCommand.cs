using log4net;
using System;
using System.Security;
using System.Configuration;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Principal;
using System.IO;
using System.Threading;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using Unity;
using Enums = VELTATIA.TRS.Common.Data.Interface.Enums;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;


namespace VELTATIA.TRS.Pub.Main.Logic.Commands
{
    /// <summary>
    /// Handles the process of generating Tables.  It has the ability to generate
    /// both a word and/or a pdf table.  
    /// <para>When generating a word table, it is sufficient to indicate this using
    /// the  <see cref="GenerateWordTable"/> property.  This will pull the table template
    /// from the selected ITableNode's content (<see cref="ITableNode.TableContent"/>)
    /// , and create a new word document with the 
    /// entries.  The boolean property to indicate whether we are to generate the word
    /// table is true by default.</para>
    /// <para>When generating a pdf table, there is a little bit more information that
    /// must be provided in order for us to be able to generate the pdf.  If we would like
    /// to generate the pdf, the <see cref="GeneratePDFTable"/> property must be indicated.
    /// This is set to false by default, but is automatically set to true by many of the utility
    /// forms this command resides in.  If the <see cref="GeneratePDFTable"/> property is set to true,
    /// we still use the ITableNode's content to retrieve the content (<see cref="ITableNode.TableContent"/>),
    /// and in addition, we will retrieve the ITableNode's current word document so that we can convert the
    /// current Table word document to pdf.</para>
    /// <para>As with the TOC and TOF generators, the table generator will attempt to generate more than 
    /// one entry per row in either the table of irregularity or table B.  This is limited to one entry per row 
    /// line by default.  To change this, please use the <see cref="AddForRepeatingRow"/> property.</para>
    /// </summary>
    public class TableCommand : IWorkerProcessHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TableGenerator _tableGenerator;

        private ITableNode _tableNode;

        [Dependency]
        public System.Func<TableGenerator> GetTableGenerator { get; set; }

        /// <summary>
        /// This assumes GetTableGenerator was injected; otherwise _tableGenerator stays null and
        /// the next line throws. The two options are copied on every access, so changes made after
        /// the first access still reach the generator.
        /// </summary>
        private TableGenerator TableGenerator
        {
            get
            {
                if (_tableGenerator == null && GetTableGenerator != null)
                    _tableGenerator = GetTableGenerator();


                _tableGenerator.IsIndentTableEntries = IsIndentTableEntries;
                _tableGenerator.AddForRepeatingRow = AddForRepeatingRow;
                return _tableGenerator;
            }
        }

        [Dependency]
        public System.Func<PubDmsHelper> CreatePubDmsHelper { get; set; }

        [Dependency]
        public System.Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }

        [Dependency]
        public System.Func<IFileTransferUtilities> CreateFileTransferUtilities { get; set; }

        private IPublication _publication;
        public IPublication Publication
        {
            set
            {
                _publication = value;
            }
        }

        private IPublicationController _publicationController;
        [Dependency]
        public System.Func<IPublicationController> GetPublicationController
        {
            get;
            set;
        }

        protected IPublicationController PublicationController
        {
            get
            {
                if (_publicationController == null && GetPublicationController != null)
                {
                    _publicationController = GetPublicationController();
                }

                return _publicationController;
            }
        }

        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper
        {
            get;
            set;
        }

        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper==null && GetServiceHelper != null)
                    _serviceHelper = GetServiceHelper();
                
                return _serviceHelper;
            }
        }

       
        /// <summary>
        /// This defaults to true so that a table node with no Word table yet still gets one
        /// generated.
        /// </summary>
        private bool _GenerateWordTable = true;
        /// <summary>
        /// Indicates whether we will (re-)generate the Word Table.  This value
        /// is true default by default in case we proceed with just a blank ITableNode
        /// selected for generation.
        /// </summary>
        public bool GenerateWordTable
        {
            get { return _GenerateWordTable; }
            set { _GenerateWordTable = value; }
        }

        private bool _GeneratePDFTable = false;
        /// <summary>
        /// Indicates whether we are to re-generate the PDF table.
        /// </summary>
        public bool GeneratePDFTable
        {
            get { return _GeneratePDFTable; }
            set { _GeneratePDFTable = value; }
        }

        /// <summary>
        /// Returns a new guid to use for a new Doc
        /// </summary>
        private string NewGuid
        {
            get
            {
                return Guid.NewGuid().ToString();
            }
        }




        /// <summary>
        /// This holds the attached worker process, or null when none is attached. The progress and
        /// cancellation calls do nothing while it is null.
        /// </summary>
        private IWorkerProcess _proc = null;

        /// <summary>
        /// Determines whether to indent table entries.  Currently, this is used by the
        /// edit tables process, which wishes to view the table's output as close to the 
        /// output as possible.  Other processes will call this with this property as 
        /// true (which is the default).
        /// </summary>
        public bool IsIndentTableEntries { get; set; } = true;


        /// <summary>
        /// In Table A, it is possible to have more than one cell in a row, depending on 
        /// the template being used for the table.  By default, before a row is filled, 
        /// we will move onto the next row in a table.  By indicating this value to true,
        /// we will go down the column until the cell describes a different data element.
        /// As an example, consider two elements, element 1 and element 2.  Element 1 has
        /// 100 different rarities associated with it, while element 2 has only 2.  If
        /// <see cref="AddForRepeatingRow"/> is false, element2 will only have two rows 
        /// describing its attributes and others will be blank.  If <see cref="AddForRepeatingRow"/>
        /// is true, expect to see 100 rows for each element.  This is only used for Table A.
        /// </summary>
        public bool AddForRepeatingRow { get; set; }= false;

        /// <summary>
        /// Table generates both a WORD and/or PDF Table.  If the Publication's TableLocation is filled,
        /// the output is uploaded into this folder/subdir.  
        /// 
        /// </summary>
        /// <param name="tableNode"></param>
        /// <returns>Whether or not the process successfully ran</returns>
        public bool GenerateTable(ITableNode tableNode)
        {
            Log.Info("Setting preliminary permissions for generating local tables");
            // The permission set starts empty, and each permission is added as unrestricted before
            // Assert. The assert covers this method's frame for the rest of the run.
            var perms = new System.Security.PermissionSet(PermissionState.None);

            try
            {
                perms.AddPermission(new SecurityPermission(PermissionState.Unrestricted));
                perms.AddPermission(new System.Security.Permissions.EnvironmentPermission(PermissionState.Unrestricted));
                perms.AddPermission(new FileIOPermission(PermissionState.Unrestricted));
                perms.AddPermission(new ReflectionPermission(PermissionState.Unrestricted));
                perms.AddPermission(new UIPermission(PermissionState.Unrestricted));
                perms.Assert();

                Log.Info("Permissions set, starting table generation");

                TableGenerator.UpdateStatusAndLog($"Starting Table Generation for table {tableNode.Name}", Enums.MessageSeverity.Info);

                _tableNode = tableNode;

                // This must be set before any generation call so the generator uses this
                // publication's options. _publication must be assigned beforehand, otherwise a
                // NullReferenceException occurs here.
                TableGenerator.PubOptions = _publication.PubOptions;


                // Cancellation is checked between the major steps. Whatever CheckCancellationFlag
                // raises ends up in the handlers below.
                HandleProcessCancellation();

                string newGuid = NewGuid;
                
                // The Word and PDF outputs share one guid, so the files of a single run pair up by
                // name inside the session folder. Both use the "toc-" prefix.
                string wordFilePath = Path.Combine(ServiceHelper.LoginService.SessionFolder, $"toc-{newGuid}.doc");
                string pdfFilePath = Path.Combine(ServiceHelper.LoginService.SessionFolder, $"toc-{newGuid}.pdf");

                var templateDmsRnd = _tableNode.TableContent.Table.TableTemplate.Document;
                
                // Producing only a PDF needs an existing Word table to convert, so with no Word
                // document the Word step is forced on. GenerateTableForPDF reads
                // TableContent.WordDocument without a null check.
                if (!GenerateWordTable && tableNode.TableContent.WordDocument == null)
                {
                    TableGenerator.UpdateStatusAndLog($"Forcing generation of word table, as there is no word table", Enums.MessageSeverity.Info);
                    GenerateWordTable = true;
                }
                if (!GenerateWordTable && !GeneratePDFTable)
                {
                    TableGenerator.UpdateStatusAndLog($"User has chosen not to regenerate either the PDF or Word tables. Exiting.", Enums.MessageSeverity.Info);
                    // Returning false here means nothing was requested; no files are created and
                    // the database is not touched.
                    return false;
                }
                if (GenerateWordTable)
                {
                    TableGenerator.UpdateStatusAndLog($"Generating Word Table...", Enums.MessageSeverity.Info);
                    // When the Word table is regenerated, the PDF is produced in the same pass
                    // from the new output. GenerateTableForPDF is used only when the existing Word
                    // table is reused.
                    if (!GenerateTableForWord(templateDmsRnd, pdfFilePath, wordFilePath))
                    {
                        return false;
                    }
                    if (AttachedWorkerProcess != null)
                    {
                        // Progress moves one step for the generation phase and one more for each
                        // upload, so a full Word and PDF run takes three steps.
                        AttachedWorkerProcess.PerformProgressBarStep();
                    }
                    
                }
                else
                {
                    TableGenerator.UpdateStatusAndLog($"Generating PDF Table...", Enums.MessageSeverity.Info);
                    if (!GenerateTableForPDF(pdfFilePath))
                    {
                        return false;
                    }
                    if (AttachedWorkerProcess != null)
                    {
                        AttachedWorkerProcess.PerformProgressBarStep();
                    }
                    
                }

                TableGenerator.UpdateStatusAndLog($"Table generation job for Word and/or PDF table succeeded, starting upload process", Enums.MessageSeverity.Info);


                TableGenerator.UpdateStatusAndLog($"Retrieving table folder location", Enums.MessageSeverity.Info);

                DmsFile wordFile=null;
                // The existing Word table is looked up so the upload can target that DMS file,
                // resolved to its current or latest version, rather than only a new one.
                if (_tableNode.TableContent.WordDocument != null)
                {
                    TableGenerator.UpdateStatusAndLog($"Checking to see if the word table already exists in docbase", Enums.MessageSeverity.Info);

                    try
                    {
                        string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(tableNode.TableContent.WordDocument.Dms);

                        // set to DMS wordfile that user wants to update
                        var dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, tableNode.TableContent.WordDocument.Volume);
                        if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
                        {

                            using (LogTimerFactory.DMSTimer(Log, "GenerateTable"))
                            {
                                using (var dms = ServiceHelper.GetDmsMetaRepository())
                                {
                                    wordFile = dms.VolumeGetDmsObjectFromLabel(dmsVolume,
                                        _tableNode.TableContent.WordDocument.InitialID,
                                        _tableNode.TableContent.WordDocument.VersionLabel) as DmsFile;

                                    if (wordFile != null)
                                    {
                                        wordFile = CreatePubDmsHelper().GetCurrentOrLatest(wordFile);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This exception is caught by the general handler below, which reports
                            // the failure and returns false.
                            throw new Exception("Could not log in with current user mapping");
                        }
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        string status = "Cannot access the previously generated word table.  You do not have sufficient permissions with your current user mapping to access the file. Please check the log file for more information. Table generation failed.";
                        status = string.Format(status, _publication.TableLocation);
                        TableGenerator.UpdateStatusAndLog(status, Enums.MessageSeverity.Error);

                        // Common_Job_Generate_Table_Data
                        Log.Error("Error getting previously generated word file.", uae);
                        return false;
                    }
                    catch (Exception e)
                    {
                        string status = "Cannot access the previously generated word table.  There was an error accessing the output file.  Please check the log file for more information.  Table generation failed.";
                        status = string.Format(status, _publication.TableLocation);
                        TableGenerator.UpdateStatusAndLog(status, Enums.MessageSeverity.Error);

                        // Common_Job_Generate_Table_Data
                        Log.Error("Error getting previously generated word file.", e);
                        return false;
                    }
                }
                // This may set wordFile to null when the existing Word table lives under another
                // driver, folder or volume. The uploads below then receive no existing file for
                // that table.
                DmsFolder outputLocFolder = RetreiveOutputLocation(ref wordFile);


                if (outputLocFolder == null)
                {
                    return false;
                }

                if (GenerateWordTable)
                {
                    Log.Info("Uploading word table.");
                    if (!_tableNode.UploadWordTable(wordFilePath, outputLocFolder, ref wordFile, null))
                    {
                        Log.Error("There was an error uploading the word file to the output location. Exiting.");
                        return false;
                    }
                    Log.Info("Removing all old PDF table information and updating database for Word table");
                    // A regenerated Word table no longer matches any earlier PDF, so the PDF
                    // reference is cleared before the optional PDF upload runs.
                    _tableNode.TableContent.PdfDocument = null;
                    if (_tableNode.TableContent.WordDocument != null)
                    {
                        _tableNode.TableContent.WordDocument.UpdateDb();
                    }

                    if (AttachedWorkerProcess != null)
                    {
                        AttachedWorkerProcess.PerformProgressBarStep();
                    }

                }
                

                if (GeneratePDFTable)
                {
                    Log.Info("Uploading PDF Table.");
                    // PageCount comes from the TableGenerator that produced the output in this
                    // run. The PDF is linked to wordFile, which may be null after
                    // RetreiveOutputLocation.
                    if (!_tableNode.UploadPDFTable(pdfFilePath, outputLocFolder, wordFile, TableGenerator.PageCount, null))
                    {
                        Log.Error("There was an error uploading the pdf file to the output location. Exiting.");
                        return false;
                    }
                    Log.Info("Updating database info for the new PDF table");
                    if (_tableNode.TableContent.PdfDocument != null)
                    {
                        _tableNode.TableContent.PdfDocument.UpdateDb();
                    }

                    
                    if (AttachedWorkerProcess != null)
                    {
                        AttachedWorkerProcess.PerformProgressBarStep();
                    }
                }

                Log.Info("Updating table node/content database information");
                // The content record is saved before the node record, after both uploads have
                // succeeded. A failed upload returns before either is saved.
                _tableNode.TableContent.UpdateDb();
                _tableNode.UpdateDb();

                Log.Info("Table generation/uploading complete");
            }
            catch (System.Threading.ThreadAbortException)
            {
                //safe to eat this
            }
            catch (Exception e)
            {
                // Common_Job_Unknown_Error
                Log.Error("An unknown error occurred while generating tables.", e);
                TableGenerator.UpdateStatusAndLog("An unknown error occurred while processing these tables.  Please check the logs for more details.", Enums.MessageSeverity.Error);
                return false;
            }
            finally
            {
                // This removes the permission types from the set object. The assert itself ends
                // when this method returns.
                Log.Info($"Removing permissions for table generation...");

                perms.RemovePermission(typeof(UIPermission));
                perms.RemovePermission(typeof(SecurityPermission));
                perms.RemovePermission(typeof(System.Security.Permissions.EnvironmentPermission));
                perms.RemovePermission(typeof(FileIOPermission));
                perms.RemovePermission(typeof(ReflectionPermission));

                Log.Info($"Permissions properly removed");
            }
            return true;
        }

        private bool GenerateTableForWord(IDmsRendition templateDmsRnd, string pdfFilePath, string wordFilePath)
        {

            // templateDmsRnd comes from the node's TableTemplate document and must not be null.
            Log.Info($"Fetching Table Template {templateDmsRnd.ReferencePath}");

            TableGenerator.UpdateStatusAndLog($"Fetching Table Template {templateDmsRnd.ReferencePath}", Enums.MessageSeverity.Info);

            // The extension for the local copy is taken from the template document's reference
            // path.
            IDmsDocument wordDoc = templateDmsRnd.Version.Document;

            // Copy the file locally before trying to use PdfCreator class  
            string filePath = Guid.NewGuid().ToString() + Path.GetExtension(wordDoc.ReferencePath);
            string htmlFilePath = Path.Combine(ServiceHelper.LoginService.SessionFolder, filePath);

            Log.Info(string.Format("Copying template locally", htmlFilePath));
            
            if (!CopyFileLocal(templateDmsRnd, ref htmlFilePath))
            {
                Log.Info("Copying template failed. Exiting");
                TableGenerator.UpdateStatusAndLog($"Unable to retrieve the Table Template document for rendering. Exiting.", Enums.MessageSeverity.Error);
                return false;
            }

            HandleProcessCancellation();

            Log.Info("Copying template succeeded");

            if (GeneratePDFTable == false)
            {
                Log.Info("We have not chosen to re-generate the PDF table, so we are resetting the path");
                // An empty PDF path is handed to the generator when no PDF is wanted, even though
                // GenerateTable supplied one.
                pdfFilePath = "";
            }
            
                
            Log.Info("Generating table process starting...");
            if(!TableGenerator.GenerateWordAndPDFTable(_tableNode, null, htmlFilePath, wordFilePath, pdfFilePath))
            {
                Log.Info("There was an error generating the table. Exiting.");
                return false;
            }

            
            HandleProcessCancellation();

            Log.Info("Table was generated successfully");

            return true;
        }

        private bool GenerateTableForPDF(string pdfFilePath)
        {
            Log.Info($"Fetching Word Table {_tableNode.TableContent.WordDocument.Version.Document.ReferencePath}");
            TableGenerator.UpdateStatusAndLog($"Fetching Word Table {_tableNode.TableContent.WordDocument.Version.Document.ReferencePath}", Enums.MessageSeverity.Info);

            // The path starts empty, and CopyFiles fills it in. CopyFileLocal then joins the
            // result with the session folder.
            string wordFilePath = string.Empty;

            Log.Info("Copying Word table locally");
            if (!CopyFileLocal(_tableNode.TableContent.WordDocument,  ref wordFilePath))
            {
                Log.Info("Unable to copy the Word table locally. Exiting");
                TableGenerator.UpdateStatusAndLog($"Unable to retrieve the Table word document for rendering. Exiting.", Enums.MessageSeverity.Error);
                return false;
            }
            TableGenerator.UpdateStatusAndLog($"Generating PDF Table", Enums.MessageSeverity.Info);

            Log.Info("PDF Table Generatin process starting...");
            if (!TableGenerator.GeneratePDFTable(_tableNode, wordFilePath, pdfFilePath))
            {
                Log.Info("There as an issue while trying to convert the table to PDF.  Exiting");
                return false;
            }

            Log.Info("PDF table generation succeeded.");
            return true;
        }

        /// <summary>
        /// Copies the file represented by file represented by the dmsFile locally and updates the
        /// filePath with this value.
        /// </summary>
        /// <param name="rend"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool CopyFileLocal(IDmsRendition rend, ref string filePath)
        {
            try
            {
                Log.Info($"Copying file {rend.ReferencePath} to {filePath}");
                if (!CreateFileTransferUtilities().CopyFiles(rend, ref filePath))
                {
                    Log.Info("File could not be copied. Returning false");
                    return false;
                }
            }
            catch (Exception e)
            {
                string err = string.Empty;

                Log.Error("There was an error while trying to copy this file", e);
                err = "Handled Exception while trying to copy the document {0} for rendering.";

                return false;
            }
            // Path.Combine returns the second argument unchanged when it is already rooted. So a
            // full path from CopyFiles stays as it is, and a bare name such as "a.doc" becomes
            // "<session>\a.doc".
            filePath = Path.Combine(ServiceHelper.LoginService.SessionFolder, filePath);
            return true;
        }

        /// <summary>
        /// Retreives the output folder for StrucPub.  If the folder path is not specified, try getting the 
        /// output location from the current populated contnet in the current ITableNode.
        /// </summary>
        /// <param name="wordFile">A previously existing word table - may be null</param>
        /// <returns>null if we were not able to successfully retrieve or create the output folder - either
        /// by using the ITableNode content or creating one in the Publication's output location</returns>
        private DmsFolder RetreiveOutputLocation(ref DmsFile wordFile)
        {
            DmsFolder outputLocFolder = null;
            
            try
            {
                // TableLocation is resolved to a folder on every run. A null result, a permission
                // error and any other error each give null with their own status message.
                outputLocFolder = CreateDmsHelperUtilities().GetDmsFolderFromPath(_publication.TableLocation);

                if (outputLocFolder == null)
                {
                    string status = "The output folder {0} could not be retrieved.  Please make sure this folder was not moved/deleted, and that you have proper user mappings to the folder.";
                    status = string.Format(status, _publication.TableLocation);

                    TableGenerator.UpdateStatusAndLog(status, Enums.MessageSeverity.Error);
                    // Common_Job_Generate_Publication_OutputLoc_Failed
                    Log.Error(status);
                    return null;
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                string status = "Cannot save the table to output location {0}.  You do not have sufficient permissions with your current user mapping to save to the output location. Please check the log file for more information. Table generation failed.";
                status = string.Format(status, _publication.TableLocation);
                TableGenerator.UpdateStatusAndLog(status, Enums.MessageSeverity.Error);

                // Common_Job_Generate_Publication_OutputLoc_Failed
                Log.Error(status, uae);
                return null;
            }
            catch (Exception e)
            {
                string status = "Cannot save the table to output location {0}.  There was an error retrieving the output location. Please check the log file for more information. Table generation failed.";
                status = string.Format(status, _publication.TableLocation);
                TableGenerator.UpdateStatusAndLog(status, Enums.MessageSeverity.Error);

                // Common_Job_Generate_Publication_OutputLoc_Failed
                Log.Error(status, e);
                return null;
            }

            // There was an issue somewhere with the initial version of the word file
            // set to be the wrong volume.  We will just try to upload a new version
            // if this has happened.
            if (wordFile != null)
            {
                // check whether the the word table is in the same volume as the origianl table course

                string driver1 = ServiceHelper.DmsManager.GetDriverName(outputLocFolder.Volume.DmsRepositoryName);
                string driver2 = ServiceHelper.DmsManager.GetDriverName(wordFile.Volume.DmsRepositoryName);

                string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driver1);

                // When IgnoreCaseComparePath is true for the endpoint, the folder IDs below are
                // compared without case. With no endpoint the comparison is case-sensitive.
                bool isLinux = false;
                if (driverServiceEndpoint != null && driverServiceEndpoint.Length > 0)
                {
                    isLinux = ServiceHelper.DmsManager.IgnoreCaseComparePath(driverServiceEndpoint);
                }

                using (var dms = ServiceHelper.GetDmsMetaRepository())
                {
                    // The parent folder of the existing Word file must be the output folder
                    // itself, compared by InitialID.
                    var isMatchDirectory = String.Compare(outputLocFolder.InitialID, dms.ObjectGetParent(wordFile).InitialID,
                        isLinux) == 0;

                    // A mismatch in driver, parent folder or volume name drops the reference, so
                    // the existing file is never passed on to the upload.
                    if (driver1 != driver2 || !isMatchDirectory ||
                        outputLocFolder.Volume.Name != wordFile.Volume.Name)
                    {
                        wordFile = null;
                    }
                }
            }

            return outputLocFolder;
        }






        #region Implementation of IWorkerProcessHelper

        /// <summary>
        /// Releases the currently assigned process, if any.
        /// </summary>
        public void DetachWorkerProcess()
        {
            // Detaching disposes the process, so a caller must not use it again after this call.
            _proc?.Dispose();
            _proc = null;
        }


        /// <summary>
        /// Returns the Worker process that has been assigned is so, null otherwise.
        /// </summary>
        public IWorkerProcess AttachedWorkerProcess => _proc;


        /// <summary>
        /// Assigns the current process to the helper class.
        /// </summary>
        /// <param name="proc">The process to assign</param>
        public void AttachWorkerProcess(IWorkerProcess proc)
        {
            // Attaching does not dispose any previously attached process.
            _proc = proc;
        }

        public void HandleProcessCancellation()
        {
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.CheckCancellationFlag();
        }

        public void SetProcessCancellable(bool isCancellable, bool showMessage)
        {
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.SetCancellable(isCancellable, showMessage);
        }
        #endregion Implementation of IWorkerProcessHelper
    }
}
