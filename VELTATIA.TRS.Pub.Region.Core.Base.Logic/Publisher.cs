/*
 * Provides the shared machinery that publishing agents build on to turn a tree of publication
 * nodes into PDF output. It finds each node's PDF in a document management system, rewrites links,
 * bookmarks and table-of-contents cells so they point into the final output, and runs configured
 * post-publishing processes. Subclasses implement Publish and OutputFolder, and must fill the
 * protected state (_job, _targetPub, _pubOptions, _logWriter, _nodeList, _counterMap and the
 * lookup tables) before calling helpers, because the helpers read it directly.
 * CreateFileLookupHashTables indexes nodes by reference path and by version key. The link and
 * bookmark resolvers use those indexes to map a target file and page to a page counter, and
 * ConvertDest2PubPage turns that counter into a final page.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Interop;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using Microsoft.Win32;
using VELTATIA.TRS.Common.Core.Logic;

using System.Diagnostics;
using Unity;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using Magnification = VELTATIA.TRS.Common.Core.Logic.Magnification;
using Rect = VELTATIA.TRS.Common.PDF.Interface.Rect;
using ConvertHelper = VELTATIA.TRS.Common.Utility.Helper.ConvertHelper;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;
using IBookmark = VELTATIA.TRS.Common.PDF.Interface.IBookmark;
using IAction = VELTATIA.TRS.Common.PDF.Interface.IAction;
using IAnnotation = VELTATIA.TRS.Common.PDF.Interface.IAnnotation;
using ActionType = VELTATIA.TRS.Common.Data.Interface.Enums.ActionType;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using DirectoryInfo = System.IO.DirectoryInfo;

#endregion

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Abstract base for publishing agents. A subclass supplies Publish and OutputFolder; this
    /// class supplies the link, bookmark, table, attribute and DMS helpers, which all read the
    /// protected fields declared at the end of the class. Dependencies arrive through Unity
    /// property injection as factory delegates, so a helper asks its factory whenever it needs a
    /// collaborator. Only six of them (rendition service, page counter, page counter singleton,
    /// variable evaluator, table generator and service helper) are cached behind a property after
    /// first use.
    /// </summary>
    public abstract class Publisher : IPublisher, IDisposable
    {
        /// <summary>
        /// Holds the rendition service after first use; the DmsRenditionService property fills it
        /// from the injected GetDmsRenditionService factory.
        /// </summary>
        private VELTATIA.TRS.Common.Core.Interface.IDmsRendition _dmsRenditionService;
        /// <summary>The exposed property for GetDmsRenditionService injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IDmsRendition> GetDmsRenditionService { get; set; }
        /// <summary>The DmsRenditionService object.</summary>
        protected VELTATIA.TRS.Common.Core.Interface.IDmsRendition DmsRenditionService
        {
            get {
                // The factory runs on the first read that finds the cache empty and a factory
                // present. Without an injected factory the property returns null, and the next
                // read tries again, so nothing is cached until the dependency property is set.
                if (_dmsRenditionService == null && GetDmsRenditionService != null)
                {
                    _dmsRenditionService = GetDmsRenditionService();
                }
                return _dmsRenditionService;
            }
        }

        /// <summary>
        /// Cached page counter service, created the first time PageCounter is read after injection.
        /// </summary>
        private VELTATIA.TRS.Common.Core.Interface.IPageCounter _pageCounter;
        /// <summary>The exposed property for GetPageCounter injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IPageCounter> GetPageCounter { get; set; }
        /// <summary>The PageCounter object.</summary>
        protected VELTATIA.TRS.Common.Core.Interface.IPageCounter PageCounter
        {
            get {
                // Same lazy pattern as the rendition service: one factory call, then the cached
                // instance is returned on every later read.
                if (_pageCounter == null && GetPageCounter != null)
                {
                    _pageCounter = GetPageCounter();
                }
                return _pageCounter;
            }
        }
        /// <summary>
        /// Cached singleton page counter service, filled on first read of PageCounterSingleton.
        /// </summary>
        private VELTATIA.TRS.Common.Core.Interface.IPageCounterSingleton _pageCounterSingleton;
        /// <summary>The exposed property for GetPageCounterSingleton injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IPageCounterSingleton> GetPageCounterSingleton { get; set; }
        /// <summary>The PageCounterSingleton object.</summary>
        protected VELTATIA.TRS.Common.Core.Interface.IPageCounterSingleton PageCounterSingleton
        {
            get {
                if (_pageCounterSingleton == null && GetPageCounterSingleton != null)
                _pageCounterSingleton = GetPageCounterSingleton();                
                return _pageCounterSingleton;
            }
        }

        /// <summary>
        /// Cached variable evaluator. It is used for table cell text, document bookmark titles and
        /// output folder names, so all three share one instance per publisher.
        /// </summary>
        private VELTATIA.TRS.Common.Core.Interface.IPubVariableEvaluator _pubVariableEvaluator;
        /// <summary>The exposed property for GetPubVariableEvaluator injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IPubVariableEvaluator> GetPubVariableEvaluator { get; set; }
        /// <summary>The PubVariableEvaluator object.</summary>
        protected VELTATIA.TRS.Common.Core.Interface.IPubVariableEvaluator PubVariableEvaluator
        {
            get {
                // The evaluator is requested from the factory only once; later reads return the
                // stored instance even if the factory property is replaced.
                if (_pubVariableEvaluator == null && GetPubVariableEvaluator != null)
                {
                    _pubVariableEvaluator = GetPubVariableEvaluator();
                }
                return _pubVariableEvaluator;
            }
        }

        /// <summary>
        /// Cached table generator. Its attribute-name properties and XmlNameSpace are the
        /// vocabulary used to read the table layout XML stored inside table PDFs.
        /// </summary>
        private VELTATIA.TRS.Pub.Region.Core.Base.Interface.ITableGenerator _tableGenerator;
        /// <summary>The exposed property for GetTableGenerator injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Pub.Region.Core.Base.Interface.ITableGenerator> GetTableGenerator { get; set; }
        /// <summary>The TableGenerator object.</summary>
        protected VELTATIA.TRS.Pub.Region.Core.Base.Interface.ITableGenerator TableGenerator
        {
            get {
                // Created on first use; GetAllTableColumnInfo and ReconcileTableTargets read its
                // names many times per table, all from this one instance.
                if (_tableGenerator == null && GetTableGenerator != null) {
                    _tableGenerator = GetTableGenerator();
                }
                return _tableGenerator;
            }
        }
               
        /// <summary>
        /// Cached service helper. Some methods go through this property (for example SetContentType
        /// and IsMidasIntegration), while others call GetServiceHelper directly on each use.
        /// </summary>
        private VELTATIA.TRS.Common.Core.Interface.IServiceHelper _serviceHelper;
        /// <summary>The exposed property for GetServiceHelper injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>The ServiceHelper object.</summary>
        protected VELTATIA.TRS.Common.Core.Interface.IServiceHelper ServiceHelper
        {
            get {
                // Lazily resolves the helper once; a null factory leaves the property returning
                // null.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>The exposed property for GetDmsVersionService injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IDmsVersion> GetDmsVersionService { get; set; }

        /// <summary>The exposed property for GetDmsDocumentService injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IDmsDocument> GetDmsDocumentService { get; set; }

        /// <summary>The exposed property for GetAttributeMappingService injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IAttributeMapping> GetAttributeMappingService { get; set; }

        /// <summary>The exposed property for GetConfigService injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Configuration.Interface.IConfig> GetConfigService { get; set; }

        /// <summary>The exposed property for GetTaskLogService injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Job.Interface.IJob, VELTATIA.TRS.Common.Core.Interface.ITaskLog> GetTaskLogService { get; set; }

        /// <summary>The exposed property for GetFilePropertiesService injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Pub.Region.Core.Base.Interface.IFileProperties> GetFilePropertiesService { get; set; }

        /// <summary>The exposed property for GetLogWriter injection.</summary>
        [Dependency]
        public System.Func<log4net.ILog, VELTATIA.TRS.Job.Interface.IJob, VELTATIA.TRS.Common.Core.Interface.ILogWriter> GetLogWriter { get; set; }

        /// <summary>The exposed property for GetPublishProcessAuditLogger injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Pub.Region.Core.Base.Interface.IPublishProcessAuditLogger> GetPublishProcessAuditLogger { get; set; }

        /// <summary>The exposed property for GetPublishProcessLogger injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.ILogWriter, VELTATIA.TRS.Pub.Region.Core.Base.Interface.IPublishingProcess, VELTATIA.TRS.Pub.Region.Core.Base.Logic.Interop.PublishProcessLogger> GetPublishProcessLogger { get; set; }

        /// <summary>The exposed property for GetPublishAgentUtilities injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Pub.Region.Core.Base.Interface.IPublishAgentUtilities> GetPublishAgentUtilities { get; set; }

        /// <summary>The exposed property for GetMultiLineHelper injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Pub.Region.Core.Base.Interface.IMultiLineHelper> GetMultiLineHelper { get; set; }

        /// <summary>The exposed property for GetPubBookmarkAction injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Interface.IPubBookmarkAction> GetPubBookmarkAction { get; set; }

        /// <summary>The exposed property for GetTabProcessor injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Job.Interface.IJob, VELTATIA.TRS.Common.Core.Interface.IDmsRendition, double, double,
            VELTATIA.TRS.Common.Core.Interface.ILogWriter, VELTATIA.TRS.Common.Core.Interface.ITabProcessor>
            GetTabProcessor { get; set; }

        /// <summary>The exposed property for GetPubDmsHelper injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.Core.Logic.PubDmsHelper> GetPubDmsHelper { get; set; }

        /// <summary>The exposed property for CreatePdfDocument injection.</summary>
        [Dependency]
        public System.Func<VELTATIA.TRS.Common.PDF.Interface.IDocument> CreatePdfDocument { get; set; }

        /// <summary>
        /// The full path of the DMS folder to which to output the this publication.
        /// </summary>
        public abstract DmsFolder OutputFolder { get; }
        /// <summary>
        /// This method does all the publishing for this agent.
        /// </summary>
        /// <returns>True if the publishing was successful</returns>
        public abstract bool Publish();

        /// <summary>
        /// Delete old temporary files /windows/temp/ipub files.
        /// </summary>
        public virtual void DeleteOldTemps()
        {
            // Get Path and Delete Old Files
            string filePath = Path.GetTempPath();
            // Combines the system temporary path with the fixed folder name ipub. Only files
            // directly inside that folder are removed; subfolders and their contents are left in
            // place.
            filePath = Path.Combine(filePath, "ipub");

            // A missing folder means there is nothing to clean, so the method returns without
            // touching _logWriter.
            if (!Directory.Exists(filePath)) return;
            var di = new DirectoryInfo(filePath);
            // GetFiles returns an array snapshot of the folder, so deleting files inside the loop
            // does not disturb the enumeration.
            foreach (var file in di.GetFiles())
            {
                // Each file has its own try, so one file that cannot be deleted does not stop the
                // remaining files from being removed.
                try
                {
                    File.Delete(file.FullName);
                }
                catch (Exception e)
                {
                    string msg =
                        "Publisher: Failed to delete temporary files from older jobs \"{0}\" Exception={1}";
                            
                    msg = String.Format(msg, file.FullName, e.GetType().ToString());
                    // Failures are logged at Error severity with the file path and exception type,
                    // then swallowed. Because the log goes through _logWriter, that field must be
                    // set before DeleteOldTemps is called.
                    _logWriter.Write(msg, e, MessageSeverity.Error, string.Empty);
                }
            }
        }

        /// <summary>
        /// Runs the post publish processes.
        /// </summary>
        protected virtual void RunPostPubProcesses()
        {
            // Runs in two phases. First it reads the PostPublishingProcesses configuration section
            // and places each entry into an array slot given by its Index. Then it writes the job
            // XML once and runs the processes in slot order. The ReturnValue a process reports
            // decides whether the next one runs, and an unexpected exception is handled according
            // to the process's Importance.
            string msg;
            //Add the post pub files to the job
            IPostPublishingProcess[] postPubInstances;
            try
            {
                // GetSection returns whatever object the section handler built. The as-cast gives
                // null both when the section is absent and when it is not an IPublishingProcess
                // array, and either case is logged as nothing to run.
                var curInfo =
                    ConfigurationManager.GetSection("PostPublishingProcesses") as IPublishingProcess[];
                if (curInfo == null)
                {
                    msg = "No post publishing processes specified to be ran.";
                    _logWriter.Write(msg, MessageSeverity.Info, msg);
                    return;
                }
                // The array is sized to the number of configured entries and filled by Index, so
                // run order follows each entry's Index value rather than its order in the
                // configuration. An Index at or beyond the entry count throws and is handled by
                // the general catch below.
                postPubInstances = new IPostPublishingProcess[curInfo.Length];
                foreach (IPublishingProcess curface in curInfo)
                {
                    // An entry that only implements IPublishingProcess stops the whole setup: the
                    // PubException thrown here passes through the PubException catch below to the
                    // caller instead of being logged and skipped.
                    if (!(curface is IPostPublishingProcess))
                    {
                        msg =
                            $"Process {curface.Name} does not properly implement the IPostPublishingProcess interface and cannot be ran.";
                        throw new PubException(msg);
                    }
                    postPubInstances[curface.Index] = curface as IPostPublishingProcess;
                }
            }
            catch (PubException)
            {
                // PubException is rethrown unchanged so the invalid-process error reaches the
                // caller rather than being absorbed by the general catch.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure while reading the configuration is logged as Critical and all
                // post processes are skipped, but the job itself is not failed.
                msg = "There was an error retrieving post publishing process information.";
                _logWriter.Write(msg, e, MessageSeverity.Critical, msg + "  Please check the log for more details.", e.ToString());
                return;
            }


            // The XML file is written once and the same path is given to every process, so all
            // processes read the same job description file.
            var xmlPath = CreatePostPubProcessXML();
            // One audit logger instance is shared by all processes in this run, while each process
            // gets its own PublishProcessLogger built from _logWriter.
            var auditlogger = GetPublishProcessAuditLogger();
            foreach (IPostPublishingProcess process in postPubInstances)
            {
                try
                {
                    // Disabled processes are skipped with an Info message, and their ReturnValue
                    // is left unchanged.
                    if (!process.Enabled)
                    {
                        msg =
                            $"Post publishing process {process.Name} was disabled. Skipping.";
                        _logWriter.Write(msg, MessageSeverity.Info, msg);
                        continue;
                    }
                    msg =
                        $"Running post publishing process {process.Name}";
                    _logWriter.Write(msg, MessageSeverity.Info, msg);

                    // The per-process logger wraps _logWriter together with the process, so
                    // messages a process writes can be tied to it.
                    var procLogger = GetPublishProcessLogger(_logWriter, process);


                    // Passing the array by ref lets a process read or replace it. The foreach
                    // evaluated the array once at its start, so a replacement does not change
                    // which processes this loop runs.
                    CustomProcessReturnValue result = process.Run(xmlPath, ref postPubInstances, procLogger, auditlogger);
                    // Storing the result on the process lets later processes read earlier outcomes
                    // through the shared array.
                    process.ReturnValue = result;

                    // Success and Completed are treated alike: both log an Info message and the
                    // loop continues.
                    if (result == CustomProcessReturnValue.Success || result == CustomProcessReturnValue.Completed)
                    {
                        msg =
                            $"Post Publish Process {process.Name} has run and completed successfully. Running next process.";
                        _logWriter.Write(msg, MessageSeverity.Info, msg);
                    }
                    else if (result == CustomProcessReturnValue.Cancel)
                    {
                        msg =
                            $"Post Publish Process {process.Name} was cancelled. Running next process.";
                        // Cancel is informational only; the loop moves on to the next process.
                        _logWriter.Write(msg, MessageSeverity.Info, msg);
                    }
                    else if (result == CustomProcessReturnValue.StopProcesses)
                    {
                        msg =
                            $"Post Publish Process {process.Name} was cancelled. All upcoming processes are cancelled as specified by signal from this process.";
                        _logWriter.Write(msg, MessageSeverity.Info, msg);
                        // StopProcesses ends the loop without failing the job; the remaining
                        // processes are neither run nor given a ReturnValue.
                        break;
                    }
                    else if (result == CustomProcessReturnValue.Failure)
                    {
                        msg =
                            $"Post Publish Process {process.Name} failed. Running next process.";
                        // Failure is logged as a Warning and does not affect the remaining
                        // processes.
                        _logWriter.Write(msg, MessageSeverity.Warning, msg);
                    }
                    else if (result == CustomProcessReturnValue.FailureStopProcesses)
                    {
                        msg =
                            $"Post Publish Process {process.Name} failed. All upcoming processes are cancelled as specified by signal from this process.";
                        _logWriter.Write(msg, MessageSeverity.Warning, msg);
                        // FailureStopProcesses logs a Warning and stops the remaining processes,
                        // but the job continues.
                        break;
                    }
                    else if (result == CustomProcessReturnValue.FailJob)
                    {
                        msg =
                            $"Post Publish Process {process.Name} failed. Publish job is marked as failed and all upcoming processes are cancelled as specified by signal from this process.";
                        _logWriter.Write(msg, MessageSeverity.Critical, msg);
                        // FailJob is the only return value that fails the publish job; the
                        // PubException passes straight through the PubException catch below to the
                        // caller.
                        throw new PubException($"Publish job failed by post publish process {process.Name}.");
                    }
                }
                catch (PubException)
                {
                    // A PubException raised inside a process, or by FailJob above, is rethrown
                    // without the Importance handling.
                    throw;
                }
                catch (Exception e)
                {
                    msg =
                        $"An unhandled exception occurred in Post Publishing Process {process.Name}.";
                    // Unexpected exceptions are graded by Importance: NotImportant and Important
                    // both continue with the next process (logged as Warning and Critical
                    // respectively), VeryImportant stops the remaining processes, and Essential
                    // fails the job. Any other Importance value falls out of the catch and the
                    // loop continues.
                    if (process.Importance == CustomProcessImportance.NotImportant)
                    {
                        msg += " Running next process.";
                        _logWriter.Write(msg, e, MessageSeverity.Warning, msg);
                        continue;
                    }
                    if (process.Importance == CustomProcessImportance.Important)
                    {
                        msg += " Running next process.";
                        _logWriter.Write(msg, e, MessageSeverity.Critical, msg);
                        continue;
                    }
                    if (process.Importance == CustomProcessImportance.VeryImportant)
                    {
                        msg += " All upcoming processes are cancelled because this is a high importance post publishing process.";
                        _logWriter.Write(msg, e, MessageSeverity.Critical, msg);
                        break;
                    }
                    if (process.Importance == CustomProcessImportance.Essential)
                    {
                        msg += " Failing job because this is an essential post publishing process.";
                        _logWriter.Write(msg, e, MessageSeverity.Critical, msg);
                        // Essential processes turn an unhandled error into job failure through
                        // PubException.
                        throw new PubException("Unhandled exception for essential post publishing process caused job failure.");
                    }
                }

            }
        }

        /// <summary>
        /// Creates an xml file that contains all relevant job information
        /// for the post publish processes to use when they are ran.
        /// </summary>
        /// <returns>Path to where the file was saved.</returns>
        protected virtual string CreatePostPubProcessXML()
        {
            //Create a temporary file that will have publication information to be passed to
            //post publish processes.
            var doc = new XmlDocument();
            // The document has one root element, PublishProcessInformation, whose children are
            // written in this order: an empty database element, job, publication, then anything
            // AddAdditionalProcessXML appends, and finally the nodes tree.
            var root = (XmlElement)doc.AppendChild(doc.CreateElement("PublishProcessInformation"));
            var database = (XmlElement)root.AppendChild(doc.CreateElement("database"));
            var job = (XmlElement)root.AppendChild(doc.CreateElement("job"));
            // The job element holds the job ID, submitting user, creation date and processing
            // server, taken from the job's data model.
            job.SetAttribute("id", _job.ID.ToString());
            job.SetAttribute("submittingUser", _job.DataModel.UserName);
            // CreationDate.ToString uses the current culture's date and time format, so a process
            // reading this attribute has to parse it with that culture.
            job.SetAttribute("creationDate", _job.DataModel.CreationDate.ToString());
            job.SetAttribute("processingServer", _job.DataModel.ServerName);
            // Property may be null, in which case the null-conditional leaves clusters null and no
            // clusters attribute is written.
            IProperty clusters = _job.Property?.OpenSubKey("Clustering");
            if (clusters != null)
            {
                var subKeys = clusters.GetValueNames();
                if (subKeys.Length > 0)
                {
                    // The value names under Clustering become one comma-separated attribute; for
                    // example, names A and B give clusters="A,B". With no names the attribute is
                    // omitted rather than written empty.
                    job.SetAttribute("clusters", string.Join(",", subKeys));
                }
            }
            // Enum.GetName writes the symbolic name of the job type rather than its numeric value.
            job.SetAttribute("jobType", Enum.GetName(typeof(JobQueueType), _job.JobType));
            var publication = (XmlElement)root.AppendChild(doc.CreateElement("publication"));
            publication.SetAttribute("id", _targetPub.ID.ToString());
            publication.SetAttribute("name", _targetPub.Name);
            // The output type is written by name, like the job type; the output location and
            // status are copied as stored strings.
            publication.SetAttribute("outputType", Enum.GetName(typeof(OutputType), _targetPub.OutputType));
            publication.SetAttribute("outputLocation", _targetPub.OutPutLocation);
            publication.SetAttribute("status", _targetPub.PublicationStatus);
            // statusPropertyKey is written only when GetProperties returns a property for
            // PubOptions\Status; its value is that property's ID.
            var pubStatusProp = _targetPub.GetProperties(@"PubOptions\Status");
            if (pubStatusProp != null)
            {
                publication.SetAttribute("statusPropertyKey", pubStatusProp.ID.ToString());
            }
            // A customVariables element appears only when the publication has at least one custom
            // variable. Each key becomes a customVariable child whose name and value come from
            // ToString on the key and on the stored value.
            if (_targetPub.CustomVars != null && _targetPub.CustomVars.Count > 0)
            {
                var pubCustomVarsProp = _targetPub.GetProperties(@"PubOptions\CustomVariables");
                var cusVars = (XmlElement)publication.AppendChild(doc.CreateElement("customVariables"));
                if (pubCustomVarsProp != null)
                {
                    // The propertyKey attribute is added only when the CustomVariables property
                    // exists, so the element may carry variables without a key.
                    cusVars.SetAttribute("propertyKey", pubCustomVarsProp.ID.ToString());
                }
                foreach (var key in _targetPub.CustomVars.Keys)
                {
                    var cusVar = (XmlElement)cusVars.AppendChild(doc.CreateElement("customVariable"));
                    cusVar.SetAttribute("name", key.ToString());
                    cusVar.SetAttribute("value", _targetPub.CustomVars[key].ToString());
                }
            }
            var category = (XmlElement)publication.AppendChild(doc.CreateElement("category"));
            // Category, product and publication type are all read through PublicationType.Product,
            // so each of these must be set on the target publication or this method throws.
            category.SetAttribute("id", _targetPub.PublicationType.Product.Category.ID.ToString());
            category.SetAttribute("name", _targetPub.PublicationType.Product.Category.Name);

            var product = (XmlElement)publication.AppendChild(doc.CreateElement("product"));
            product.SetAttribute("id", _targetPub.PublicationType.Product.ID.ToString());
            product.SetAttribute("name", _targetPub.PublicationType.Product.Name);

            var pubType = (XmlElement)publication.AppendChild(doc.CreateElement("publicationType"));
            pubType.SetAttribute("id", _targetPub.PublicationType.ID.ToString());
            pubType.SetAttribute("name", _targetPub.PublicationType.Name);

            // The subclass hook runs after the publication data is written and before the nodes
            // element is appended.
            AddAdditionalProcessXML(doc);

            // SaveTreeXml starts at the root node's children; the root itself gets no Node
            // element, only the nodes wrapper.
            SaveTreeXml(_targetPub.RootNode, (XmlElement)root.AppendChild(doc.CreateElement("nodes")));

            var pubHelper = GetPublishAgentUtilities();
            // The file gets an .xml extension in the publisher's temporary location, and its path
            // is the value every process receives.
            var path = pubHelper.GetPublisherTempFilePath(".xml", null);
            doc.Save(path);

            return path;
        }

        /// <summary>
        /// Override to add additional information to the PostPubXML file.
        /// </summary>
        /// <param name="doc"></param>
        protected virtual void AddAdditionalProcessXML(XmlDocument doc)
        {
            //Do nothing. Override to add additional information
        }

        /// <summary>
        /// Called recursively to add all node information to the processes xml file.
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="previousElement"></param>
        private void SaveTreeXml(IPubNode rootNode, XmlElement previousElement)
        {
            var nodeIds = new Hashtable();
            XmlElement newElement = null;
            // Walks depth first: each child's Node element is appended, filled, offered to
            // AddAdditionalNodeXML, and then receives its own children as nested Node elements, so
            // the XML nesting mirrors the publication tree.
            foreach (IPubNode childNode in rootNode.ChildNodes)
            {
                newElement = (XmlElement)previousElement.AppendChild(previousElement.OwnerDocument.CreateElement("Node"));
                newElement.SetAttribute("id", childNode.ID.ToString());
                newElement.SetAttribute("name", childNode.Name);
                newElement.SetAttribute("pageCount", childNode.PageCount.ToString());
                newElement.SetAttribute("level", childNode.Level.ToString());
                newElement.SetAttribute("moduleNumber", childNode.ModuleNum.ToString());
                // NodeNumber, ShortTitle and OutputMapping are written as stored strings;
                // ModuleNum, Level, PageCount and OmitFromTable go through ToString.
                newElement.SetAttribute("nodeNumber", childNode.NodeNumber);
                newElement.SetAttribute("type", Enum.GetName(typeof(NodeType), childNode.NodeType));
                newElement.SetAttribute("shortTitle", childNode.ShortTitle);
                newElement.SetAttribute("outputMapping", childNode.OutputMapping);
                newElement.SetAttribute("omitFromTables", childNode.OmitFromTable.ToString());
                // Document keys are written only for nodes that have a document; dmsDocumentKey
                // and the source rendition attributes each also depend on the DmsDocument or
                // DmsRendition being present.
                if (childNode.Document != null)
                {
                    newElement.SetAttribute("documentKey", childNode.Document.ID.ToString());
                    if (childNode.Document.DmsDocument != null)
                    {
                        newElement.SetAttribute("dmsDocumentKey", childNode.Document.DmsDocument.ID.ToString());
                    }
                    if (childNode.Document.DmsRendition != null)
                    {
                        // The source rendition block records where the node's content came from:
                        // DMS, volume, initial and version IDs, version label and content type.
                        newElement.SetAttribute("dmsRenditionKey", childNode.Document.DmsRendition.ID.ToString());
                        newElement.SetAttribute("sourceDMS", childNode.Document.DmsRendition.Dms);
                        newElement.SetAttribute("sourceVolume", childNode.Document.DmsRendition.Volume);
                        newElement.SetAttribute("sourceInitialID", childNode.Document.DmsRendition.InitialID);
                        newElement.SetAttribute("sourceVersionID", childNode.Document.DmsRendition.VersionID);
                        newElement.SetAttribute("sourceVersionLabel", childNode.Document.DmsRendition.VersionLabel);
                        newElement.SetAttribute("sourceContentType", childNode.Document.DmsRendition.ContentType);
                    }
                }
                // The hook runs before recursion, so attributes a subclass adds to this element
                // are set before its child Node elements are appended.
                AddAdditionalNodeXML(childNode, newElement);
                // A null ChildNodes collection ends the descent for this branch.
                if (childNode.ChildNodes != null)
                {
                    SaveTreeXml(childNode, newElement);
                }
            }
        }

        /// <summary>
        /// Override to add additional node information to the PostPubXML file for each node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parent"></param>
        protected virtual void AddAdditionalNodeXML(IPubNode node, XmlElement parent)
        {
            //Do nothing. Override to add additional information
        }

        /// <summary>
        /// Takes the table cell information from the xml and gets a rectangle for the
        /// table cell on the pdf page.
        /// </summary>
        /// <param name="attribs">Attribute collection from table xml for the cells.</param>
        /// <param name="pageTop">Top location of the page.</param>
        /// <returns>Rectangle containing those dimensions.</returns>
        protected Rectangle GetCellsRectangle(XmlAttributeCollection attribs, int pageTop)
        {
            // Converts one cell's top, height, left and width attributes from the table XML into
            // integer page units, scaling each by 10000 and measuring top down from pageTop.
            var _ch = new ConvertHelper();

            // Example: pageTop 100000 with top "1.5", height "0.5", left "2" and width "3" gives
            // top 85000 and finally Rectangle(20000, 85000, 30000, 5000).
            var top = pageTop - _ch.ToDouble(attribs["top"].Value) * 10000;
            var height = _ch.ToDouble(attribs["height"].Value) * 10000;
            var left = _ch.ToDouble(attribs["left"].Value) * 10000;
            var width = _ch.ToDouble(attribs["width"].Value) * 10000;

            // Convert.ToInt32 on a double rounds to the nearest integer, with halves going to the
            // even neighbour, rather than truncating.
            return new Rectangle(System.Convert.ToInt32(left), System.Convert.ToInt32(top), System.Convert.ToInt32(width), System.Convert.ToInt32(height));
        }

        /// <summary>
        /// Gets all the table column information from the xml columns element.
        /// </summary>
        /// <param name="columns">Gets all the information from the XML for the table.</param>
        /// <returns></returns>
        private ArrayList GetAllTableColumnInfo(XmlNode columns)
        {
            // Builds one Hashtable per child of the columns element, keyed by the TableGenerator
            // attribute names. Positions, widths and paddings are stored as doubles scaled by
            // 10000, while the two alignment values are parsed as invariant-culture integers.
            var _ch = new ConvertHelper();

            // Store column information, since they are the same for every page
            var columnInfo = new ArrayList();
            // The list keeps the XML child order, so StampTableColumns can pair columnInfo[i] with
            // the i-th column child.
            foreach (XmlNode child in columns.ChildNodes)
            {
                var attribs = child.Attributes;

                var column = new Hashtable();

                // Each attribute must be present: a missing one makes the indexer return null and
                // the .Value access throws, which ReconcileTableTargets reports as a PubException.
                column.Add(TableGenerator.XmlAttrColumnLeft, _ch.ToDouble(attribs[TableGenerator.XmlAttrColumnLeft].Value) * 10000);
                column.Add(TableGenerator.XmlAttrColumnWidth, _ch.ToDouble(attribs[TableGenerator.XmlAttrColumnWidth].Value) * 10000);
                // Alignment codes stay raw integers; StampTableColumns treats 1 as middle or
                // centre, 2 as bottom or right, and anything else as top or left.
                column.Add(TableGenerator.XmlAttrCellVertAlign, Convert.ToInt32(attribs[TableGenerator.XmlAttrCellVertAlign].Value, CultureInfo.InvariantCulture));
                column.Add(TableGenerator.XmlAttrCellHorizAlign, Convert.ToInt32(attribs[TableGenerator.XmlAttrCellHorizAlign].Value, CultureInfo.InvariantCulture));
                column.Add(TableGenerator.XmlAttrColumnTopPad, _ch.ToDouble(attribs[TableGenerator.XmlAttrColumnTopPad].Value) * 10000);
                column.Add(TableGenerator.XmlAttrColumnBottomPad, _ch.ToDouble(attribs[TableGenerator.XmlAttrColumnBottomPad].Value) * 10000);

                columnInfo.Add(column);
            }

            return columnInfo;
        }

        /// <summary>
        /// Creates a bookmark in the pdfDoc specified using the rootbookmark, volume's pagecounter
        /// and a collection of bookmarks for one level of the output.
        /// </summary>
        /// <param name="bookmarkTarget">Document to add the bookmark to.</param>
        /// <param name="sourceCounter">A counter from the source document.</param>
        /// <param name="root">RootBookmark in the pdfDoc.</param>
        /// <param name="bookmarks">A collection of bookmarks from the internal raster engine output.</param>
        /// <param name="pageCounters">An hashTable of all pagecounters for each bookmark in the pdf.
        /// key is the bookmark being processed, value is the pagecounter it goes to.</param>
        /// <param name="tableNode">TableNode that the bookmarks goes to</param>
        /// <param name="tableBookmark">TableBookmark that the bookmarks goes to</param>
        private void CreateTableBookmark(IDocument bookmarkTarget, IPageCounter sourceCounter, ref IBookmark root,
                                        PubBookmarkCollection bookmarks, Hashtable pageCounters, IPubNode tableNode, ITableBookmark tableBookmark)
        {
            // Mirrors a bookmark tree into bookmarkTarget under root: each bookmark gets a child
            // created by CreateNewBookmark, and its own children are added recursively under that
            // new child. Every action-bearing bookmark in the tree points at the same destination,
            // tableBookmark.PageCounter, so the whole subtree targets one table row's destination.
            foreach (IPubBookmark bookmark in bookmarks)
            {
                string dest = null;
                var isDest = false;
                IBookmark newBookmark = null;
                IPageCounter destinationCounter = null;
                // A bookmark without an action keeps a null destination, which CreateNewBookmark
                // turns into a web link or a None placeholder based on tableBookmark.Type.
                if (bookmark.Action != null)
                {
                    dest = bookmark.Action.NamedDestination;
                    isDest = bookmark.Action.IsNamedDestination;
                    destinationCounter = tableBookmark.PageCounter;
                }

                // The named-destination flag and name travel with the bookmark so
                // CreateNewBookmark can choose between a name-based and a page-based action.
                newBookmark = CreateNewBookmark(bookmarkTarget, sourceCounter, ref root, destinationCounter, bookmark, tableBookmark, pageCounters, isDest, dest);
                var newChildDoc = bookmark.ChildCollection as PubBookmarkCollection;
                
                // Recursion makes the new child the root for this bookmark's children, keeping the
                // source nesting.
                CreateTableBookmark(bookmarkTarget, sourceCounter, ref newBookmark, newChildDoc, pageCounters, tableNode, tableBookmark);
            }
        }

        /// <summary>
        /// Goes through the merged table on a tablenode and stamps the links so that
        /// they work (allows stamping of PdfCom variables).
        /// </summary>
        /// <param name="counter"></param>
        /// <param name="node"></param>
        /// <param name="nodeDoc"></param>
        protected void ReconcileTableTargets(IPageCounter counter, IPubNode node, ref IDocument nodeDoc)
        {
            // Stamps the links and cell text of a merged table PDF using the layout XML stored in
            // the PDF itself: for each page it selects that page's rows, resolves each row's
            // destination, records a TableBookmark per row in node.TableBookmarks, and stamps
            // every column. nodeDoc is modified in place; the caller saves it.
            var _ch = new ConvertHelper();

            // Only table nodes are processed; any other node type returns before logging or
            // touching the document.
            if (node.NodeType != NodeType.Table) return;
            string msg = String.Format("Reconciling Table node {0} targets.", node.Name);
            _logWriter.Write(msg, MessageSeverity.Info, string.Empty);

            // pdfText is created fresh for every row and released in that row's finally, so no
            // font or text carries over from one row to the next.
            IText pdfText = null;

            try
            {
                //Load in the raster engine's xml output for the merged table
                var xmlDoc = new XmlDocument();
                XmlNode columns;

                try
                {
                    // The table's layout XML is stored as metadata inside the PDF under the
                    // TableGenerator namespace. If it cannot be read or parsed, the job fails with
                    // a Critical message asking for the table to be regenerated.
                    string meta = nodeDoc.GetMetaData(TableGenerator.XmlNameSpace);
                    xmlDoc.LoadXml(meta);
                }

                catch (Exception e)
                {
                    msg =
                        "There was an error processing table node {0}.  It seems the data for this table was corrupt, or was corrupted in transit to the dms where it resides.  Please re-generate this table and republish.";

                    msg = String.Format(msg, node.Name);
                    _logWriter.Write(msg, e, MessageSeverity.Critical, msg);
                    throw new PubException();
                }

                // The first columns element anywhere in the XML defines the column layout for
                // every page. If there is none, columns is null, the next steps throw, and the
                // outer catch reports a PubException.
                columns = xmlDoc.SelectSingleNode(".//" + TableGenerator.XmlAttrColumns);

                var firstRow = columns.ChildNodes[0];

                // Column geometry is read once and reused for every row on every page.
                ArrayList columnInfo = this.GetAllTableColumnInfo(columns);

                //Create a list of each columns formatting string.
                var tableNode = node as ITableNode;
                // FormatString holds one format per stamped column, separated by the {CB} marker.
                // For example "A{CB}B" becomes ["A", "B"]; existing newlines also split, and a
                // blank FormatString or a non-table node gives an empty array.
                var formatStrings = (tableNode != null &&
                    !String.IsNullOrWhiteSpace(tableNode.TableContent.Table.FormatString))
                    ? tableNode.TableContent.Table.FormatString.Replace("{CB}", "\n").Split('\n')
                    : new string[0];

                var numPages = nodeDoc.PageCount;

                //Create a list of bookmarks for this node.
                node.TableBookmarks.Clear();

                // With the font cache enabled, the document's font map is prepared once here and
                // each row's font is added below before stamping; ReleaseFontsForStamp in the
                // outer finally runs whatever the outcome.
                if (!_doNotUseFontCache)
                {
                    nodeDoc.PrepareFontMap();
                }
                // Go through each page of the merged PDF document.
                for (var idxPage = 0; idxPage < numPages; idxPage++)
                {
                    // Get the pdf page.
                    IPage pdfPage = nodeDoc.GetPage(idxPage);
                    
                    int left, right, bottom, top;
                    // The crop box bottom becomes the pageTop argument that StampTableColumns
                    // measures row positions from.
                    pdfPage.GetCropBox(out left, out bottom, out right, out top);
                    // The page is closed and released in the finally below even when a row fails.
                    try
                    {
                        // Grab all the cell from the xml document for this table for the current page.
                        var xpath = @"//{0}[@{1}={2}]";

                        // Selects the row elements whose page-number attribute equals this page's
                        // one-based number; idxPage 0 selects rows with page number 1.
                        xpath = string.Format(xpath, TableGenerator.XmlAttrRow, TableGenerator.XmlAttrPageNumber, (idxPage + 1).ToString());
                        XmlNodeList rows = xmlDoc.SelectNodes(xpath);

                        // lastSection remembers the destination file used by the hybrid bookmark
                        // block below, so consecutive rows pointing into the same file build its
                        // bookmarks only once per run of rows on this page.
                        var lastSection = String.Empty;

                        foreach (XmlNode row in rows)
                        {
                            try
                            {
                                // Get the properties for placement and stamping.
                                pdfText = nodeDoc.CreateNewText();
                                // Row top, height and font size are scaled by 10000 like the
                                // column data, so all rectangle math in StampTableColumns uses one
                                // unit.
                                var curRowTop = _ch.ToDouble(row.Attributes[TableGenerator.XmlAttrRowTop].Value) * 10000;
                                var curRowHeight = _ch.ToDouble(row.Attributes[TableGenerator.XmlAttrRowHeight].Value) * 10000;
                                var curRowFontSize = _ch.ToDouble(row.Attributes[TableGenerator.XmlAttrFontSize].Value) * 10000;
                                // The destination page is read as an invariant-culture integer and
                                // may be replaced later for hybrid merged documents.
                                var pageNumber = Convert.ToInt32(row.Attributes[TableGenerator.XmlAttrDestinationPage].Value, CultureInfo.InvariantCulture);
                                var curRowFontFamily = row.Attributes[TableGenerator.XmlAttrFontFamily].Value;

                                if (!_doNotUseFontCache)
                                {
                                    // A font that cannot be added throws PubException from
                                    // AddFontToPDFDoc, which the outer catch rethrows.
                                    AddFontToPDFDoc(ref nodeDoc,
                                                    curRowFontFamily,
                                                    "table node " + node.Name);
                                }
                                // nodeKey identifies the publication node this row refers to;
                                // GetTableDestinationCounter uses it to find the page counter when
                                // the row has no explicit destination.
                                long nodeKey = Convert.ToInt64(row.Attributes[TableGenerator.XmlAttrNodeId].Value, CultureInfo.InvariantCulture);
                                var destination = (string)null;
                                bool isVirt = false;
                                var type = ActionType.None;
                                // Destination definition, type and virtual flag are read together.
                                // When the definition attribute is missing the row is an internal
                                // link resolved by nodeKey alone, and type stays None.
                                if (row.Attributes[TableGenerator.XmlAttrDestDefinition] != null)
                                {
                                    destination = row.Attributes[TableGenerator.XmlAttrDestDefinition].Value;
                                    // Enum.Parse with ignoreCase true accepts the type text in any
                                    // casing; an unknown name throws and is reported through the
                                    // outer catch.
                                    type = (ActionType)Enum.Parse(typeof(ActionType), row.Attributes[TableGenerator.XmlAttrDestType].Value, true);
                                    isVirt = Convert.ToBoolean(row.Attributes[TableGenerator.XmlAttrDestIsVirtual].Value, CultureInfo.InvariantCulture);
                                }
                                 
                                IPageCounter dest = GetTableDestinationCounter(node, nodeKey, idxPage, pageNumber, type, destination, isVirt);
                                IPageCounter destCounter = dest;
                                // For a destination inside a document merged into another, hybrid
                                // publishers retarget the row at the merge parent's counter and
                                // compute the page within the combined document. destCounter keeps
                                // the original sub-document counter for the bookmark work below.
                                if (dest != null && dest.PubNode.IsMergedSubDocument())
                                {
                                    var parent = ((IDocumentNode)dest.PubNode).GetMergeParent();
                                    if (parent != null && this is HybridPublisher)
                                    {
                                        // In hybrid gathr, we want to get the page offset from the parent outline node (merged document)
                                        pageNumber = (this as HybridPublisher).GetCombinedDocumentTargetPageNum(dest);
                                        // The merge parent's counter is looked up by the parent
                                        // node's ID in the counter map.
                                        dest = _counterMap[parent.ID];
                                    }
                                }
                                var text = row.Attributes[TableGenerator.XmlAttrRowText].Value;
                                var leftPadding = Convert.ToInt32(row.Attributes[TableGenerator.XmlAttrLeftPadding].Value);
                                // The TableBookmark records everything resolved for this row. It
                                // is added to node.TableBookmarks even without a destination, so
                                // list positions match row order, which
                                // GetAllTableBookmarkPageCounters relies on.
                                var newBookmark = new TableBookmark(node, 
                                                                nodeKey, 
                                                                idxPage, 
                                                                pageNumber, 
                                                                type, 
                                                                destination, 
                                                                isVirt, 
                                                                dest, 
                                                                text, 
                                                                leftPadding);
                                // When a section outline node has no document of its own and
                                // SectionNodesAdoptNextDocPagination is set, the bookmark's
                                // PageCounter moves to the counter of the node's
                                // NextNodeForNodeCover, or to null when there is none.
                                if (dest != null && dest.PubNode is IOutlineNode && dest.PubNode.GetDocument() == null
                                        && _pubOptions.SectionNodesAdoptNextDocPagination)
                                {
                                    newBookmark.PageCounter = (dest.PubNode as IOutlineNode).NextNodeForNodeCover == null
                                                                  ? null
                                                                  : (dest.PageCounterMap as PageCounterMap)[(dest.PubNode as IOutlineNode).NextNodeForNodeCover.ID];
                                }
                                try
                                {
                                    var tNode = node as ITableNode;
                                    // Only merged tables in a HybridPublisher whose destination
                                    // has an existing temp file reach the bookmark copy below.
                                    if (tNode.TableType == TableType.Merged && this is HybridPublisher)
                                    {
                                        if (dest != null
                                            && !string.IsNullOrWhiteSpace(dest.TempFilePath)
                                            && File.Exists(dest.TempFilePath)
                                        )
                                        {
                                            IDocument tableOfContentsDoc = null;
                                            tableOfContentsDoc = CreatePdfDocument();
                                            bool isGood;
                                            {
                                                // The destination's temp file is opened to read its
                                                // bookmarks, and the source counter's temp file is
                                                // opened as the document that receives the
                                                // document-level bookmark.
                                                tableOfContentsDoc.Open(dest.TempFilePath, out isGood);
                                            }

                                            IDocument sourceDoc = null;
                                            sourceDoc = CreatePdfDocument();
                                            sourceDoc.Open(counter.TempFilePath, out isGood);
                                            // Bookmarks of a destination file are copied only when
                                            // it differs from the file used by the previous
                                            // qualifying row, so a table listing several sections
                                            // of one document does not repeat them.
                                            if (lastSection != destCounter.TempFilePath)
                                            {
                                                lastSection = destCounter.TempFilePath;  
                                                PubBookmarkCollection collection =
                                                    destCounter.PubNode.GetBookmarksFromPubAgent(true, tableOfContentsDoc, this._logWriter) as PubBookmarkCollection;
                                                IBookmark parentBookmark = sourceDoc.Bookmark;
                                                // When the bookmark options call for a
                                                // document-level entry, a parent bookmark titled
                                                // from DocBookmarkFormat is added first and the
                                                // copied bookmarks are nested under it.
                                                BookmarkOptions option = node.GetBookmarkOptions(collection);
                                                if (option == BookmarkOptions.Document || option == BookmarkOptions.Both)
                                                {
                                                    string title =
                                                        _targetPub.PubOptions.DocBookmarkFormat;
                                                    // Variables in the format are evaluated for page 1
                                                    // of the destination counter; an empty result only
                                                    // logs a warning, and the bookmark is still added
                                                    // with that title.
                                                    title = PubVariableEvaluator.EvaluateVariables(title, 
                                                                                               destCounter, 
                                                                                               1, 
                                                                                               _job, 
                                                                                               _targetPub, 
                                                                                               this._logWriter);
                                                    if (StringHelper.IsNullOrEmpty(title, true))
                                                    {
                                                        msg =
                                                            "Bookmark title for node {0} is empty.  Check the document bookmark format string.";

                                                        msg = String.Format(msg, node.Name);
                                                        _logWriter.Write(msg, MessageSeverity.Warning, msg);
                                                    }
                                                    var oldBookmark = parentBookmark.AddNewChild(title);
                                                    oldBookmark.Action = sourceDoc.CreateActionByPage("GoTo", 0,
                                                                                                  _linkFitType,
                                                                                                  0, 0, 9999999, 9999999,
                                                                                                  _linkZoom, string.Empty,
                                                                                                  0);
                                                    parentBookmark = oldBookmark;
                                                }
                                                                                      
                                                // pageCounters is null here, so CreateTableBookmark
                                                // takes every destination from newBookmark and never
                                                // consults a lookup table.
                                                CreateTableBookmark(tableOfContentsDoc, dest, ref parentBookmark,
                                                                       collection, null, node, newBookmark);
                                            }

                                            // Both documents are closed and released before the
                                            // next row; they are opened again for each qualifying
                                            // row.
                                            this.CloseAndReleasePdfDocument(ref tableOfContentsDoc);
                                            this.CloseAndReleasePdfDocument(ref sourceDoc);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Failures while copying bookmarks are only logged, so the row
                                    // is still recorded and stamped.
                                    Log.Error(ex);
                                }

                                // The row's bookmark is recorded before stamping, so a stamping
                                // failure in StampTableColumns does not remove it.
                                node.TableBookmarks.Add(newBookmark);

                                // Loop through each column for this row and stamp each cell with the pertinent values.
                                StampTableColumns(ref pdfPage, ref pdfText, dest, node, columnInfo, columns,
                                                  idxPage, bottom, pageNumber, curRowFontSize, curRowTop, curRowHeight, curRowFontFamily, destination, formatStrings, type);
                            }
                            finally
                            {
                                // Free up the pdftext resources used.
                                ReleasePdfText(ref pdfText);
                            }
                        }
                    }
                    finally
                    {
                        if (pdfPage == null) Log.Debug("Can't be null");
                        else
                        {
                            // The page is closed before its COM reference is released, once all
                            // rows on it are done.
                            ReleasePdfPage(ref pdfPage);
                        }
                    }
                }
                // After all pages are stamped, the metadata under the table namespace is set to
                // the GetCompCode value.
                nodeDoc.SetMetaData(TableGenerator.XmlNameSpace, GetCompCode());
            }
            catch (IndexOutOfRangeException iore)
            {
                // An IndexOutOfRangeException reaching here is reported as a mismatch between the
                // table template's columns and its variables, naming the template and the node,
                // and the job fails.
                var curTable = (node as ITableNode).TableContent.Table.TableTemplate.Name;
                msg =
                    "The number of columns in TOC Template {0} is less than that of the variables for the TOC {1}.";
                msg = String.Format(msg, curTable, node.Name);
                _logWriter.Write(msg, iore, MessageSeverity.Critical, msg);
                throw new PubException();
            }
            catch (EvaluateVariableException eve)
            {
                // An EvaluateVariableException is logged with its own severity and swallowed, so
                // the method returns normally after the rows stamped before it.
                _logWriter.Write(eve, eve.severity, string.Empty);
            }
            catch (PubException)
            {
                throw;
            }
            catch (Exception e)
            {
                // All other exceptions are logged as Critical and replaced by a bare PubException.
                _logWriter.Write(e, MessageSeverity.Critical, string.Empty);
                throw new PubException();
            }
            finally
            {
                // Runs on every exit from the try, including the PubException paths, so fonts
                // loaded for stamping are released.
                nodeDoc.ReleaseFontsForStamp();                
            }
        }

        /// <summary>
        /// Helper function to get the page counter for the destination.  Either uses the
        /// already existing counterMap, or retrieves the dmsFile for the current table.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="id"></param>
        /// <param name="pageIdx"></param>
        /// <param name="destPage"></param>
        /// <param name="type"></param>
        /// <param name="location"></param>
        /// <param name="isVirtual"></param>
        /// <returns></returns>
        private IPageCounter GetTableDestinationCounter(IPubNode node, long id, int pageIdx, int destPage, ActionType type, string location, bool isVirtual)
        {
            // Chooses a resolution path from the row's destination data, checked in this order: no
            // location means an internal row resolved by node ID; Web or None types have no page
            // counter; virtual rows go through rendition and version keys; anything else is a
            // relative DMS path. A null result is logged as a warning with the one-based table
            // page, then returned.
            IPageCounter destCounter = null;
            if (location == null)
            {
                //same volume, do a search based on pagecounters
                destCounter = _counterMap[id];
            }
            else if (type == ActionType.Web || type == ActionType.None)
            {
                //Not a real GoTo action.
                destCounter = null;
            }
            else if (isVirtual)
            {
                //virtual
                var version = DmsRenditionService.GetByRenditionKey(System.Convert.ToInt64(location, CultureInfo.InvariantCulture)).DmsVersionKey.Value;
                // Virtual destinations parse location as a rendition key, map it to its version
                // key, and search without a source counter, so the same-document shortcut in
                // GetDestPageCounterByVersionID is not taken.
                destCounter = this.GetDestPageCounterByVersionID(null, version, destPage, false);
            }
            else
            {
                //real physical dms file as the target, need to search for it
                var sourceCounter = _counterMap[id];
                DmsFile sourceFile = null;
                // When the row's node counter has no DmsFile yet, the node's rendition is mapped
                // to a file through the user-mapping helper; a node with no rendition leaves
                // sourceFile null and the destination null.
                if (sourceCounter.DmsFile == null)
                {
                    var rend = GetNodesDmsObject(sourceCounter.PubNode);
                    if (rend != null)
                        sourceFile = this.GetPubDmsHelper().GetUserMappingDmsFile(this._job, rend);
                }
                else
                {
                    sourceFile = sourceCounter.DmsFile;
                }
                DmsFile dmsFile = null;
                if (sourceFile != null)
                {
                    // Forward slashes become backslashes because FindRelativeDmsObject recognises
                    // only backslash-separated segments such as ..\.
                    dmsFile = this.FindRelativeDmsObject(sourceFile, location.Replace("/", "\\"));
                }
                if (dmsFile == null)
                {
                    destCounter = null;
                }
                else
                {
                    // The found file's full path is lower-cased to match the keys stored by
                    // CreateFileLookupHashTables.
                    destCounter = this.GetDestPageCounterByFile(dmsFile.FullPath.ToLower(), destPage);
                }
            }

            if (destCounter == null)
            {
                var msg = "No destination could be retrieved for an entry in table \"{0}\" on page {1}.  This can happen when ";
                msg += "a node in the table was deleted, or a bookmark inside the table has no action or an action that ";
                msg += "references a source external to the publication.";
                // The message reports the page as one-based, so pageIdx 0 appears as page 1.
                msg = string.Format(msg, node.Name, (pageIdx + 1).ToString());
                _logWriter.Write(msg, MessageSeverity.Warning, msg);
            }
            return destCounter;
        }

        /// <summary>
        /// Stamps the links and the evaluated variables of one table row into each column cell on the page.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pdfText"></param>
        /// <param name="destCounter"></param>
        /// <param name="node"></param>
        /// <param name="columnInfo"></param>
        /// <param name="columns"></param>
        /// <param name="pageIdx"></param>
        /// <param name="pageTop"></param>
        /// <param name="destPage"></param>
        /// <param name="fontSize"></param>
        /// <param name="top"></param>
        /// <param name="height"></param>
        /// <param name="fontFamily"></param>
        /// <param name="location"></param>
        /// <param name="formatStrings"></param>
        /// <param name="type"></param>
        private void StampTableColumns(ref IPage page, ref IText pdfText,
                                       IPageCounter destCounter, IPubNode node, ArrayList columnInfo, XmlNode columns,
                                       int pageIdx, int pageTop, int destPage, double fontSize, double top, double height,
                                       string fontFamily, string location, string[] formatStrings, ActionType type)
        {
            // Works through every column of one row. It builds the padded cell rectangle and adds
            // a link annotation describing the destination; for columns after the first it also
            // evaluates that column's format string and stamps it as wrapped, aligned text. Errors
            // in a single cell are logged as warnings and the next cell is tried.
            var _ch = new ConvertHelper();

            // for each column in the 1st row.  Stamp if this row is part of a section
            string msg;
            // The loop bound is the column count from the XML, and columnInfo was built from the
            // same element, so both have one entry per column.
            for (var idxCell = 0; idxCell < columns.ChildNodes.Count; idxCell++)
            {
                var column = columnInfo[idxCell] as Hashtable;

                try
                {
                    var topPad =
                        _ch.ToDouble(column[TableGenerator.XmlAttrColumnTopPad].ToString());
                    var bottomPad =
                        _ch.ToDouble(column[TableGenerator.XmlAttrColumnBottomPad].ToString());
                    var horizAlign = Convert.ToInt32(column[TableGenerator.XmlAttrCellHorizAlign], CultureInfo.InvariantCulture);
                    var vertAlign = Convert.ToInt32(column[TableGenerator.XmlAttrCellVertAlign], CultureInfo.InvariantCulture);
                    // The rectangle's Y is pageTop less the row top and top padding, and its
                    // height is the row height less both paddings. Example: pageTop 792000, row
                    // top 50000, row height 30000, top padding 2000 and bottom padding 3000 give Y
                    // 740000 and height 25000.
                    var rect = new Rectangle(
                        Convert.ToInt32(column[TableGenerator.XmlAttrColumnLeft], CultureInfo.InvariantCulture),
                        Convert.ToInt32(pageTop - (top + topPad), CultureInfo.InvariantCulture),
                        Convert.ToInt32(column[TableGenerator.XmlAttrColumnWidth], CultureInfo.InvariantCulture),
                        Convert.ToInt32(height - (topPad + bottomPad), CultureInfo.InvariantCulture)
                        );
                    if (rect.Width <= 0)
                    {
                        msg =
                            "There is a problem with table {0} where a column cannot be stamped because there is no stampable ClientRegion found.  This can happen when autofit is set for the table, and the table runs off the bounds of the printable area.  Please check the settings for this table, regenerate it, and try again.  Failing job, because there is no way the table could be properly generated.";
                        msg = string.Format(msg, node.Name);
                        _logWriter.Write(msg, MessageSeverity.Critical, msg);
                        throw new PubException(msg, MessageSeverity.Critical);
                    }

                    // Get the height of the rect page offset, this is for the case that the target page is the last page in the document,
                    // this will wrap the rectangle to one page below
                    int cellHeight = (Convert.ToInt32(height, CultureInfo.InvariantCulture));
                    // Column 0 always gets a link; other columns get one only when
                    // DoNotLinkExtraColumns is false. The annotation spans the unpadded row
                    // height, starting cellHeight below rect.Top.
                    if (idxCell == 0 || !(node as ITableNode).TableContent.Table.DoNotLinkExtraColumns)
                    {
                        IAnnotation tableCellAnnote = page.AddAnnotation("Link", 0,
                                                                         0,
                                                                         rect.Left,
                                                                         rect.Top - cellHeight,
                                                                         rect.Width,
                                                                         cellHeight);
                        try
                        {
                            if (destCounter != null)
                            {
                                // The counter is saved so a temporary swap to the next node's
                                // counter, made only for the NodeID and Page values, is undone
                                // before text stamping.
                                IPageCounter tempPageCounter = destCounter;
                                // acrobat internal dest type stamping
                                // Adobe Acrobat validation for NodeID/Page or destName
                                if (destCounter.PubNode is IOutlineNode && destCounter.PubNode.GetDocument() == null
                                        && _pubOptions.SectionNodesAdoptNextDocPagination)
                                {
                                    if ((destCounter.PubNode as IOutlineNode).NextNodeForNodeCover != null)
                                    {
                                        destCounter = (destCounter.PageCounterMap as PageCounterMap)[(destCounter.PubNode as IOutlineNode).NextNodeForNodeCover.ID];
                                    }

                                }
                                // The link carries the destination node ID and the final page from
                                // ConvertDest2PubPage as annotation hash values rather than as a
                                // PDF action.
                                tableCellAnnote.PutHashValue("NodeID", destCounter.PubNode.ID.ToString());
                                tableCellAnnote.PutHashValue("Page", System.Convert.ToString(ConvertDest2PubPage(destCounter, destPage)));
                                if (tempPageCounter.PubNode is IOutlineNode && tempPageCounter.PubNode.GetDocument() == null
                                    && _pubOptions.SectionNodesAdoptNextDocPagination)
                                {
                                    destCounter = tempPageCounter;
                                }

                            }
                            else
                            {
                                // Without a page counter the link falls back on the row's type:
                                // Web stores the location as WebLink, None stores an empty None
                                // marker, and any other type is treated as an external file, with
                                // the raw location and the unconverted destPage.
                                if (type == ActionType.Web)
                                {
                                    //external web location
                                    tableCellAnnote.PutHashValue("WebLink", location);
                                }
                                else if (type == ActionType.None)
                                {
                                    tableCellAnnote.PutHashValue("None", string.Empty);
                                }
                                else
                                {
                                    //external pdf file
                                    tableCellAnnote.PutHashValue("ExternalLocation", location);
                                    tableCellAnnote.PutHashValue("Page", destPage.ToString());
                                }
                            }
                        }
                        finally
                        {
                            // The annotation is released whether or not setting its values
                            // succeeded.
                            ReleasePdfAnnotation(ref tableCellAnnote);
                        }
                    }

                    // The first column is only a link target and never gets text, so format
                    // strings are indexed from the second column: column 1 uses formatStrings[0].
                    if (idxCell == 0) continue; /*column number, means the page number here*/
                    // The row's font family and size are applied to the shared text object before
                    // any text is measured, since the wrapping below depends on the text's
                    // measured height and width.
                    pdfText.CacheFontFamily(fontFamily);
                    pdfText.FontSize = Convert.ToInt32(fontSize, CultureInfo.InvariantCulture);
                    
                    // evaluate pdfcom variables
                    if (destCounter != null)
                    {
                        // Variables are evaluated with a one-based page (destPage + 1) against the
                        // destination counter. An empty result falls back to NoValueStamp below,
                        // as does a missing destination.
                        pdfText.Text = PubVariableEvaluator.EvaluateVariables(formatStrings[idxCell - 1],
                            destCounter,
                            destPage + 1,
                            this._job,
                            this._targetPub,
                            this._logWriter);
                    }
                    else
                    {
                        pdfText.Text = _targetPub.PubOptions.NoValueStamp;
                    }

                    if (pdfText.Text == string.Empty)
                    {
                        pdfText.Text = _targetPub.PubOptions.NoValueStamp;
                    }

                    // maxLines is how many text lines, with a 58000 gap between them, fit in the
                    // padded height, never less than one. Example: height 300000 and textHeight
                    // 100000 give (300000 + 58000) / (100000 + 58000) = 2 lines.
                    int textHeight = pdfText.Height;                    
                    int maxLines = Math.Max(1, (rect.Height + 58000) / (textHeight + 58000));
                    // The helper splits the text to the cell width into at most maxLines lines.
                    // maxLines then shrinks to the number of lines actually produced, so the
                    // vertical offsets below use the real count.
                    StringCollection lines = GetMultiLineHelper().GetMultilineLabelTableEx(pdfText, '-',
                     rect.Width, maxLines, 25, 1000, new char[] { '-' });
                    //default is 58000, this is used to calcualte the offset for the vertical centering
                    maxLines = Math.Min(maxLines, lines.Count);
                    // totTextHeight is the free vertical space left after the lines and the gaps
                    // between them, floored at zero. Continuing the example with 2 lines: 300000 -
                    // (2 * 100000 + 58000) = 42000.
                    int totTextHeight = Math.Max(0, ((rect.Height - (textHeight * maxLines + 58000 * (maxLines - 1))))); //default 58000
                    int topOfText = -1;
                    // Vertical alignment sets the position of the first line: middle shifts it
                    // down by half the free space, bottom by all of it, and top by none. In the
                    // example, middle puts the first line at rect.Top - (21000 + 100000).
                    switch (vertAlign)
                    {
                        case 1: // if aligned at middle we stamp the text in the middle of the text row y pos
                            topOfText = rect.Top - (totTextHeight / 2 + textHeight);
                            break;
                        case 2: //if aligned at bottom, we need to subtract the total height from the last text cell y pos
                            topOfText = rect.Top - (totTextHeight + textHeight);
                            break;
                        case 0: //if aligned at top we just stamp the text with normal text row y pos
                        default:
                            topOfText = rect.Top - (textHeight);
                            break;
                    }
                    var pdfTextGirth = -1;
                    foreach (var line in lines)
                    {
                        pdfText.Text = line;
                        // Horizontal alignment uses each line's own measured width: centre places
                        // it half the spare width in from the left, right ends it at rect.Right,
                        // and left starts it at rect.Left.
                        switch (horizAlign)
                        {
                            case 1:
                                pdfTextGirth = rect.Left + (rect.Width / 2 - pdfText.Width / 2); // center the text in the rect
                                break;
                            case 2:
                                pdfTextGirth = rect.Right - pdfText.Width; // subtract the width of the text from the far right limit
                                break;
                            case 0:
                            default:
                                pdfTextGirth = rect.Left;
                                break;
                        }
                       
                        // stamp the text
                        page.StampText(pdfTextGirth, topOfText, 0, 0, pdfText);
                        // Renew is called after every stamp, and each following line moves down by
                        // one text height plus the 58000 gap.
                        page.Renew();  
                        topOfText = topOfText -  (textHeight + 58000);
                    }
                    

                }
                catch (Exception e)
                {
                    msg = "Variable could not be stamped in table \"{0}\" on page {1}. Table may be missing some variables. ";
                    // When the exception message mentions CMap, guidance about missing font
                    // mapping files is appended; the cell is skipped either way and stamping
                    // continues with the next column.
                    if (e.Message.IndexOf("CMap") > -1)
                    {
                        msg += "This is most likely because font mappings are missing from the PDFCom common files folder or the Adobe common files folders.  Please make sure that the PDFCom Resource registry entry is present in the windows registry and that the folder that the entry points to contains all necessary font mappings.  If this doesn't work then please make sure that the Adobe Common folder has all the necessary fond mappings.  The most commonly used folder for Adobe Common fonts is 'C:\\Program Files\\Common Files\\Adobe\\Fonts\\Reqrd\\CMaps'.";
                    }
                    msg = String.Format(msg, node.Name, (pageIdx + 1).ToString());
                    _logWriter.Write(msg, e, MessageSeverity.Warning, msg);
                }
            }
        }

        /// <summary>
        /// Resolves the (non-VLM) hyperlinks on a PDF page.
        /// </summary>
        /// <param name="pdfPage"></param>
        /// <param name="counter"></param>
        /// <param name="node"></param>
        /// <param name="pageNumber"></param>
        protected void ResolveAcrobatLinksForPage(IPage pdfPage, IPageCounter counter, IPubNode node,
                                                                 int pageNumber)
        {
            // Rewrites the existing Link annotations on one page in place. For each link it finds
            // the destination page counter and stores on the annotation, as hash values, the
            // NodeID, the original and final page or a renamed named destination, the destination
            // rectangle and the window flag. Non-link annotations are skipped, and a failure on
            // one annotation is logged without stopping the rest of the page.
            string msg = "Resolving Acrobat Links for page number {0} in node {1}.";
            msg = string.Format(msg, pageNumber.ToString(), node.Name);
            _logWriter.Write(msg, MessageSeverity.Info, string.Empty);
            for (var idx = 0; idx < pdfPage.AnnotationCount; idx++)
            {
                IAnnotation annot = null;
                try
                {
                    annot = pdfPage.GetAnnotation(idx);

                    // Only Link annotations are processed; the outer finally still releases any
                    // other annotation that was fetched.
                    if (annot.SubType != "Link") continue;

                    IAction pdfAction = annot.Action;

                    try
                    {
                        if (pdfAction == null)
                        {
                            msg = "Link in (Node: {0} pg: {1}) has no destination.";
                            msg = string.Format(msg, node.Name, pageNumber.ToString());
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                            // A link with no action is logged and skipped; both finally blocks
                            // still run.
                            continue;
                        }
                        IPageCounter destCounter = null;
                        var destPage = -1;
                        var pubDestPage = -1;
                        var destName = string.Empty;
                        try
                        {
                            // The action's subtype decides the lookup (GoTo within the same file,
                            // GoToR to another file, Launch to page 0 of another file). A null
                            // counter means the target is outside this publication, and the link
                            // gets no values beyond the warning.
                            destCounter = GetDestPageCounterByAction(counter, pdfAction, ref destPage);
                            if (destCounter == null)
                            {
                                msg = CreatePDFLinkError(pdfAction, node, pageNumber);
                                _logWriter.Write(msg, MessageSeverity.Warning, msg);
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            // Lookup exceptions are reported with the target file when the action
                            // has a location, otherwise with the source node's name, and the link
                            // is skipped.
                            if (pdfAction.Location != null)
                            {
                                msg = "There was an error retrieving node information for file {0}.  Please check the log for details.";
                                msg = String.Format(msg, pdfAction.Location);
                            }
                            else
                            {
                                msg =
                                    "There was an error retrieving destination information for a link from node {0}.  An appropriate destination action was not given. Please check the log for details. ";
                                msg = String.Format(msg, counter.PubNode.Name);
                            }

                            _logWriter.Write(e, MessageSeverity.Error, msg);
                            continue;
                        }

                        // A non-numeric Destination is a named destination and is renamed with
                        // GetNewNamedDestinationName; a numeric or missing one uses destPage
                        // converted to a final page. Example: Destination "12" takes the page
                        // route, while "chapter2" takes the name route.
                        if (pdfAction.Destination != null && StringIsNumeric(pdfAction.Destination, NumberStyles.Integer) == false)
                        {
                            destName = GetNewNamedDestinationName(destCounter.PubNode, pdfAction.Destination);
                        }
                        else if (destPage > -1)
                        {
                            //add when target is in combined document                            
                            pubDestPage = ConvertDest2PubPage(destCounter, destPage);
                        }
                        else
                        {
                            msg =
                                "Link target to (File: {0} pg: {1}) from (Node: {2} pg: {3})  is not found within the publication.";
                            msg = String.Format(msg, pdfAction.Location, pdfAction.Destination, node.Name,
                                                 pageNumber.ToString());
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                            continue;
                        }

                        try
                        {
                            // Destination coordinates are copied only where positive. Height and
                            // width are top minus bottom and right minus left, with bottom or left
                            // counted as 0 when not positive. Example: bottom 100 and top 700 give
                            // DestRectangleY 100 and DestRectangleHeight 600.
                            Rect linkDestRect = pdfAction.ViewDestinationRectangle;
                            int pdfDestAnnotY = 0;
                            if (linkDestRect.bottom > 0)
                            {
                                pdfDestAnnotY = linkDestRect.bottom;
                                annot.PutHashValue("DestRectangleY", linkDestRect.bottom.ToString());
                            }
                            if (linkDestRect.top > 0)
                            {
                                int renderedRectHeight = linkDestRect.top - pdfDestAnnotY;
                                annot.PutHashValue("DestRectangleHeight", renderedRectHeight.ToString());
                            }
                            int pdfDestAnnotX = 0;
                            if (linkDestRect.left > 0)
                            {
                                pdfDestAnnotX = linkDestRect.left;
                                annot.PutHashValue("DestRectangleX", linkDestRect.left.ToString());
                            }
                            if (linkDestRect.right > 0)
                            {
                                int renderedRectWidth = linkDestRect.right - pdfDestAnnotX;
                                annot.PutHashValue("DestRectangleWidth", renderedRectWidth.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            // Something failed when trying to get some coordinates from the destination
                            // Destination will at least go to the correct page, but may not be
                            // positioned to the correct location
                            _logWriter.Write("An error occurred getting the destination coordinates of this link.  Link destination may not go to correct coordinates,"
                                + " but should go to the correct page.", e, MessageSeverity.Warning, null);
                        }

                        // origDestPage keeps the page index before conversion, and exactly one of
                        // destName and Page is written, depending on which route was taken above.
                        annot.PutHashValue("NodeID", Convert.ToString(destCounter.PubNode.ID));
                        annot.PutHashValue("origDestPage", Convert.ToString(destPage));
                        if (destName != string.Empty)
                        {
                            annot.PutHashValue("destName", destName);
                        }
                        else
                        {
                            annot.PutHashValue("Page", Convert.ToString(pubDestPage));
                        }

                        // The open-in-window flag is copied as its ToString text.
                        annot.PutHashValue("OpenInWindow", pdfAction.OpenInWindow.ToString());
                    }
                    finally
                    {
                        // The action object is released in its own finally, even when the link is
                        // skipped with continue.
                        ReleasePdfAction(ref pdfAction);
                    }
                }
                catch (Exception e)
                {
                    msg =
                        "There was an error while trying to resolve the (non-VLM) links on page {0} in node \"{1}\". There may be invalid and/or missing links in the final publication.";
                    msg = string.Format(msg, pageNumber.ToString(), node.Name);
                    // A failure on one annotation is logged as a warning and the loop goes on to
                    // the next index.
                    _logWriter.Write(msg, e, MessageSeverity.Warning, msg);
                }
                finally
                {
                    // Clean up the annotation.
                    ReleasePdfAnnotation(ref annot);
                }
            }
        }

        /// <summary>
        /// Resolves the hyperlinks on a PDF page.
        /// </summary>
        /// <param name="linkCol"></param>
        /// <param name="pdfPage"></param>
        /// <param name="currentPdfPage"></param>
        /// <param name="sourceCounter"></param>
        protected void ResolveLinkManagerHyperlinks(LM_HyperLinkCollection linkCol, IPage pdfPage, int currentPdfPage,
                                                     IPageCounter sourceCounter)
        {
            // Adds new Link annotations to the page from stored hyperlink records rather than
            // editing existing ones. The incoming collection is narrowed to links on this page;
            // the page number is one-based here and zero-based in the collection, so page 1 asks
            // for links on page index 0.
            IPubNode sourceNode = sourceCounter.PubNode;
            linkCol = linkCol.GetHyperlinksOnPageNumber(currentPdfPage - 1) as LM_HyperLinkCollection;
            string msg =
                "Resolving Virtual Links for page number {0} in node {1}.";
            msg = string.Format(msg, currentPdfPage.ToString(), sourceNode.Name);
            _logWriter.Write(msg, MessageSeverity.Info, string.Empty);
            foreach (IHyperLink hyperLink in linkCol)
            {
                try
                {
                    // Find out if file is not part of the publication.
                    VELTATIA.TRS.Common.Core.Interface.IAction hAction = hyperLink.Action;
                    IRectangle hyperLinkRect = hyperLink.Annotation.Rectangle;
                    VELTATIA.TRS.Common.Core.Interface.IAnnotation hyperLinkAnnote = hyperLink.Annotation;
                    Log.Debug(hyperLink.TargetRenditionKey);
                    Log.Debug(hyperLink.ActionType);
                    Log.Debug(hyperLink.Action.TargetPageNumber);
                    Log.Debug(hyperLink.Action.TargetPath);
                    //ZOOM Settings - All internal links should inherit zoom from the dest.
                    //Except user wants to override
                    long magnification = 10000L;
                    var curMagnification = string.Empty;
                    switch (_pubOptions.PdfLinkMagnification)
                    {
                        case "Fit Page":
                            curMagnification = "Fit";
                            break;
                        case "Fit Width":
                            curMagnification = "FitH";
                            break;
                        case "Fit Height":
                            curMagnification = "FitV";
                            break;
                        case "Fit Visible":
                            curMagnification = "FitBH";
                            break;
                        case "Inherit Zoom":
                            curMagnification = "XYZ";
                            magnification = 0;
                            break;
                        case "Default":
                            curMagnification = hAction.Magnification.ToString();
                            magnification = hAction.Zoom;
                            break;
                        default:
                            curMagnification = "XYZ";
                            // ConvertPercentage throws for text that is not a number, which the
                            // per-link catch reports before moving on to the next link.
                            magnification = ConvertPercentage(_pubOptions.PdfLinkMagnification)*100;
                            break;

                    }

                    //Begin a non-pdflink hyperlink
                    if (hyperLink.ActionType == ActionType.Web)
                    {
                        // Add the virtual link to the pdf.
                        var pdfHippyLink = pdfPage.AddAnnotation("Link", System.Convert.ToInt32(hyperLinkAnnote.Color), 
                                                                 System.Convert.ToInt32(hyperLinkAnnote.Thickness),
                                                                 System.Convert.ToInt32(hyperLinkRect.Left),
                                                                 System.Convert.ToInt32(hyperLinkRect.Bottom),
                                                                 System.Convert.ToInt32(
                                                                     (hyperLinkRect.Right - hyperLinkRect.Left)),
                                                                 System.Convert.ToInt32(
                                                                     (hyperLinkRect.Top - hyperLinkRect.Bottom))
                            );
                        // Web links store the target rendition name as WebLink; no magnification
                        // values are written for them.
                        pdfHippyLink.LineStyle = (int)hyperLink.Style;
                        pdfHippyLink.PutHashValue("WebLink", hyperLink.TargetRenditionName);
                    }
                    // if the hyperlink target has been deleted from the document, don't make a link for it
                    else if(hyperLink.ActionType == ActionType.None)
                    {
                        
                        // None links still get an annotation with the stored colour, thickness,
                        // rectangle and style, marked with an empty None value.
                        var pdfHippyLink = pdfPage.AddAnnotation("Link", System.Convert.ToInt32(hyperLinkAnnote.Color),
                                                                 System.Convert.ToInt32(hyperLinkAnnote.Thickness),
                                                                 System.Convert.ToInt32(hyperLinkRect.Left),
                                                                 System.Convert.ToInt32(hyperLinkRect.Bottom),
                                                                 System.Convert.ToInt32(
                                                                     (hyperLinkRect.Right - hyperLinkRect.Left)),
                                                                 System.Convert.ToInt32(
                                                                     (hyperLinkRect.Top - hyperLinkRect.Bottom))
                            );
                        pdfHippyLink.LineStyle = (int)hyperLink.Style;
                        pdfHippyLink.PutHashValue("None", string.Empty);
                    }
                    else
                    {
                        var destPage = -1;
                        var destName = string.Empty;
                        // Internal and remote links need a destination counter; without one the
                        // link is skipped with a warning, and no annotation is added for it.
                        var destCounter = GetDestPageCounterForLMLink(sourceCounter, hyperLink, ref destPage);
                        if (destCounter == null)
                        {
                            msg = "Link target (File: {0} pg: {1}) from (Volume: {2} Node: {3} pg: {4}) is not found within the publication.";
                            msg = string.Format(msg, hyperLink.TargetRenditionName, hAction.TargetPageNumber.ToString(),
                                                 sourceNode.Volume.Name, sourceNode.Name,
                                                 hyperLink.PageNumber.ToString());
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                            continue;
                        }

                        // Named destinations keep a renamed name; otherwise a non-negative target
                        // page is converted to the final page, and a Launch link without a page
                        // targets page 0 of the destination.
                        if (hyperLink.Action.IsNamedDestination)
                        {
                            destName = GetNewNamedDestinationName(destCounter.PubNode, hAction.NamedDestination);
                        }
                        else if (hAction.TargetPageNumber >= 0)
                        {
                            //add when target is in combined document
                            
                            destPage = ConvertDest2PubPage(destCounter, System.Convert.ToInt32(hAction.TargetPageNumber));
                        }
                        else if (hyperLink.ActionType == ActionType.Launch)
                        {
                            destPage = ConvertDest2PubPage(destCounter, 0);
                        }
                        else
                        {
                            msg =
                                "Link in (Node: {0} pg: {1}) has no destination. VLM hyperlink may be invalid for link with key \"{2}\" in database. Skipping this link.";
                            msg = string.Format(msg, sourceNode.Name, hyperLink.PageNumber.ToString(), hyperLink.ID.ToString());
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                            continue;
                        }

                        // Add the link to the page.
                        int hippyColor = (int)hyperLinkAnnote.Color;
                        // The colour is split into three bytes and put back in the same positions,
                        // so colorReversed equals the low 24 bits of the stored colour; for
                        // example 0x01FF8000 becomes 0xFF8000.
                        int r = (hippyColor >> 16) & 0xFF;
                        int g = (hippyColor >> 8) & 0xFF;
                        int b = hippyColor & 0xFF;
                        int colorReversed = (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);

                        // The annotation rectangle is the stored rectangle, with width Right -
                        // Left and height Top - Bottom.
                        var annot = pdfPage.AddAnnotation("Link", colorReversed,
                                                          System.Convert.ToInt32(hyperLinkAnnote.Thickness),
                                                          System.Convert.ToInt32(hyperLinkRect.Left),
                                                          System.Convert.ToInt32(hyperLinkRect.Bottom),
                                                          System.Convert.ToInt32(
                                                              (hyperLinkRect.Right - hyperLinkRect.Left)),
                                                          System.Convert.ToInt32(
                                                              (hyperLinkRect.Top - hyperLinkRect.Bottom))
                            );
                        try
                        {
                            annot.LineStyle = (int)hyperLink.Style;
                            IRectangle linkRect = hyperLink.Action.Rectangle;

                            // Unlike ResolveAcrobatLinksForPage, the height and width here come
                            // straight from the stored rectangle; each value is written only when
                            // positive.
                            if (linkRect.Bottom > 0)
                            {
                                annot.PutHashValue("DestRectangleY", linkRect.Bottom.ToString());
                            }
                            if (linkRect.Height > 0)
                            {
                                annot.PutHashValue("DestRectangleHeight", linkRect.Height.ToString());
                            }
                            if (linkRect.Left > 0)
                            {
                                annot.PutHashValue("DestRectangleX", linkRect.Left.ToString());
                            }
                            if (linkRect.Width > 0)
                            {
                                annot.PutHashValue("DestRectangleWidth", linkRect.Width.ToString());
                            }

                            annot.PutHashValue("NodeID", Convert.ToString(destCounter.PubNode.ID));
                            // A negative target page is recorded as origDestPage "0".
                            if (hAction.TargetPageNumber >= 0)
                            {
                                annot.PutHashValue("origDestPage", Convert.ToString(hAction.TargetPageNumber));
                            }
                            else
                            {
                                annot.PutHashValue("origDestPage", "0");
                            }
                            // destName is empty unless the link is a named destination, so
                            // page-based links store Page instead.
                            if (destName != null && destName.Length > 0)
                            {
                                annot.PutHashValue("destName", destName);
                            }
                            else
                            {
                                annot.PutHashValue("Page", Convert.ToString(destPage));
                            }

                            annot.PutHashValue("OpenInWindow", hyperLink.OpenInWindow.ToString());

                            // Magnification and Zoom are stored together, and only when a
                            // magnification name was chosen.
                            if (!string.IsNullOrEmpty(curMagnification))
                            {
                                annot.PutHashValue("Magnification", curMagnification);
                                annot.PutHashValue("Zoom", Convert.ToString(magnification));
                            }
                        }
                        finally
                        {
                            // The new annotation is released after its values are set, even if one
                            // of the PutHashValue calls throws.
                            ReleasePdfAnnotation(ref annot);
                        }
                    }
                }
                catch (Exception e)
                {
                    msg =
                        "There was an error while trying to resolve the VLM links on page {0} in node \"{1}\". There may be invalid and/or missing links in the final publication.";
                    msg = String.Format(msg, currentPdfPage.ToString(), sourceNode.Name);
                    _logWriter.Write(msg, e, MessageSeverity.Warning, msg);
                }
            }
        }

        /// <summary>
        /// This method finds the annotation passed in within pdfPage and modifies it if
        /// the preferences indicate that it should be modified.
        /// </summary>
        /// <param name="pdfPage"></param>
        /// <param name="annot"></param>
        protected void SetLinkTextColor(IPage pdfPage, IAnnotation annot)
        {
            // Check the setting for the text color of links.  If the setting isn't the default one,
            // go through the modification steps.
            if (_pubOptions.PdfLinkTextColor != "Default")
            {
                // Get the dimensions of the annotation.  Using these dimesions, find the text of the annotation
                // and modify its text's color.
                int left, right, bottom, top;
                // The annotation's rectangle bounds the area of page text that is recoloured.
                annot.GetRect(out left, out bottom, out right, out top);

                Color newColor;
                // Any setting other than Red, including unknown names, gives blue.
                switch (_pubOptions.PdfLinkTextColor)
                {
                    case "Red":
                        newColor = Color.Red;
                        break;
                    case "Blue":
                    default: //default is blue 0,0,0xFF, blue must be 0xFF or links won't be underlined.
                        newColor = Color.Blue;
                        break;
                }
                // The colour is packed with red in the low byte and blue in the high byte, so Red
                // becomes 0x0000FF and Blue 0xFF0000.
                pdfPage.SetTextColor(left, bottom, right, top, (newColor.R | newColor.G << 8 | newColor.B << 16));
            }
        }

        /// <summary>
        /// returns true if any nested bookmarks resolve to a page counter.
        /// </summary>
        /// <param name="bookmarks"></param>
        /// <param name="pageCounters"></param>
        /// <param name="sourceCounter"></param>
        /// <returns></returns>
        protected bool DoesBkmkHaveChildrenInPub(PubBookmarkCollection bookmarks, Hashtable pageCounters, IPageCounter sourceCounter)
        {
            // Answers whether any bookmark in this subtree has a destination in the publication,
            // depth first, stopping at the first hit. pageCounters values may be an
            // ITableBookmark, whose PageCounter is used, or an IPageCounter.
            foreach (IPubBookmark bookmark in bookmarks)
            {
                IPageCounter destinationCounter = null;
                if (pageCounters[bookmark] is ITableBookmark)
                {
                    ITableBookmark childBookmark = pageCounters[bookmark] as ITableBookmark;
                    destinationCounter = childBookmark.PageCounter;

                }
                else
                {
                    destinationCounter = pageCounters[bookmark] as IPageCounter;
                }
                // With MaintainOnlyBookmarksWithinSplit, a View bookmark whose destination is a
                // different counter from the source counts as having no destination.
                if (this._pubOptions.MaintainOnlyBookmarksWithinSplit)
                {
                    if (bookmark.ActionType == ActionType.View &&
                        destinationCounter != sourceCounter)
                    {
                        destinationCounter = null;
                    }
                }
                //BMK print option
                if (destinationCounter != null
                    ||
                    this.DoesBkmkHaveChildrenInPub(bookmark.ChildCollection as PubBookmarkCollection,
                                                   pageCounters, sourceCounter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a hashtable of all bookmark to a page counter.
        /// </summary>
        /// <param name="bookmarks"></param>
        /// <param name="sourceCounter"></param>
        /// <param name="pageCounters"></param>
        protected void GetAllBookmarkPageCounters(IPageCounter sourceCounter, PubBookmarkCollection bookmarks, ref Hashtable pageCounters)
        {
            // Fills pageCounters with one entry per bookmark in the tree, depth first, including
            // bookmarks whose destination is null. Hashtable.Add throws for a bookmark already
            // present, so the table must not already hold any of these bookmarks.
            foreach (IPubBookmark bookmark in bookmarks)
            {
                var pageNum = 0;
                
                var destination = this.GetDestPageCounter(sourceCounter, bookmark, ref pageNum);
                //if destination is in a combined document, we need to make sure that the pagecounter is the parent's page counter
                //so when we get the page offset it will show as the new page
                if (destination != null && destination.PubNode.IsMergedSubDocument())
                {
                    // A destination inside a document merged into another is replaced by the merge
                    // parent's counter, so page offsets are taken from the combined document.
                    if (destination.PubNode is IDocumentNode)
                    {
                        destination = _counterMap[(destination.PubNode as IDocumentNode).GetMergeParent().ID];
                    }
                }
                pageCounters.Add(bookmark, destination);
                GetAllBookmarkPageCounters(sourceCounter, bookmark.ChildCollection as PubBookmarkCollection, ref pageCounters);
            }
        }

        /// <summary>
        /// Creates a hashtable of all bookmark to a table bookmark.
        /// </summary>
        /// <param name="bookmarks"></param>
        /// <param name="tableNode"></param>
        /// <param name="pageCounters"></param>
        /// <param name="volumeNodeList"></param>
        protected void GetAllTableBookmarkPageCounters(PubBookmarkCollection bookmarks, IPubNode tableNode, ref Hashtable pageCounters, ArrayList volumeNodeList)
        {
            // Pairs bookmarks with the table's recorded TableBookmarks by position in a
            // depth-first walk, with the _tableIndex field as the shared counter. Example:
            // starting at 0 with a tree A (child A1), B, A gets TableBookmarks[0], A1 gets [1] and
            // B gets [2]. Nothing here resets the field, so a new pairing needs _tableIndex set
            // first.
            foreach (IPubBookmark bookmark in bookmarks)
            {
                if (tableNode.TableBookmarks.Count > this._tableIndex)
                {
                    var tableBookmark = tableNode.TableBookmarks[_tableIndex] as ITableBookmark;
                    pageCounters.Add(bookmark, tableBookmark);
                }
                else
                {
                    // Bookmarks beyond the number of recorded table rows map to null, and the
                    // index still advances.
                    pageCounters.Add(bookmark, null);
                }
                _tableIndex++;
                GetAllTableBookmarkPageCounters(bookmark.ChildCollection as PubBookmarkCollection, tableNode, ref pageCounters, volumeNodeList);
            }
        }

        /// <summary>
        /// Creates the required bookmarks for pdfDoc.
        /// </summary>
        /// <param name="bookmarkTarget">Document to add the bookmark to.</param>
        /// <param name="sourceCounter">A counter from the source document.</param>
        /// <param name="root">RootBookmark in the pdfDoc.</param>
        /// <param name="bookmarks">A collection of bookmarks from the internal raster engine output.</param>
        /// <param name="pageCounters">An hashTable of all pagecounters for each bookmark in the pdf.
        /// key is the bookmark being processed, value is the pagecounter it goes to.</param>
        protected void BuildDocumentBookmarkStructure(IDocument bookmarkTarget, IPageCounter sourceCounter, ref IBookmark root, PubBookmarkCollection bookmarks, Hashtable pageCounters)
        {
            // Recreates a source document's bookmark tree under root, resolving each destination
            // through pageCounters. Unresolved bookmarks become web links, None placeholders, or
            // placeholders that keep resolvable children, or they are skipped; resolved ones get a
            // named or page action. An exception ends the remaining siblings at the level where it
            // occurs and is logged, and the parent level carries on.
            var msg = string.Empty;
            try
            {
                // A null root comes from a parent bookmark that was skipped, so returning here
                // drops that bookmark's whole subtree.
                if (root == null)
                {
                    return;
                }
                foreach (IPubBookmark bookmark in bookmarks)
                {
                    var pageNum = -1;
                    string dest = null;
                    bool isDest = false;
                    IBookmark newBookmark = null;
                    IPageCounter destinationCounter = null;
                    if (bookmark.Action != null)
                    {
                        dest = bookmark.Action.NamedDestination;

                        isDest = bookmark.Action.IsNamedDestination;
                        // The destination comes only from the precomputed pageCounters; a bookmark
                        // missing from the table gives null and is handled as unresolved.
                        destinationCounter = pageCounters[bookmark] as IPageCounter;

                        if (this._pubOptions.MaintainOnlyBookmarksWithinSplit)
                        {
                            if (bookmark.ActionType == ActionType.View &&
                                destinationCounter != sourceCounter)
                            {
                                destinationCounter = null;
                            }
                        }
                    }

                    // Unresolved targets: web bookmarks keep their URI, None bookmarks become
                    // placeholders with a None action, and any other type becomes a placeholder
                    // only if some descendant resolves.
                    if (destinationCounter == null)
                    {
                        if (bookmark.ActionType == ActionType.Web)
                        {
                            //external web document, cannot resolve
                            newBookmark = root.AddNewChild(bookmark.Title);
                            newBookmark.Action = bookmarkTarget.CreateActionByWebUri(bookmark.WebURI);
                            newBookmark.Color = System.Convert.ToInt32(bookmark.Color);
                            newBookmark.Flags = System.Convert.ToInt32(bookmark.Style);
                        }
                        else if (bookmark.ActionType == ActionType.None)
                        {
                            //no destination is found
                            msg = "'None' type bookmark '{0}' was found. It will be created as a placeholder.";
                            msg = string.Format(msg, bookmark.Title);
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                            newBookmark = root.AddNewChild(bookmark.Title);
                            newBookmark.Action = bookmarkTarget.CreateNoneAction();
                            newBookmark.Color = System.Convert.ToInt32(bookmark.Color);
                            newBookmark.Flags = System.Convert.ToInt32(bookmark.Style);
                        }
                        else
                        {
                            //cannot resolve but have children that can, create place holder bookmark to nest children under.
                            msg = "Bookmark target to (File: {0} pg: {1}) from Node: \"{2}\" is not found ";
                            msg += "within the publication.";
                            if (DoesBkmkHaveChildrenInPub(bookmark.ChildCollection as PubBookmarkCollection,
                                                          pageCounters, sourceCounter))
                            {
                                msg += " Creating placeholder for this bookmark, because it has children resolving to ";
                                msg += "nodes in the publication.";
                                // The placeholder title is PlaceHolderBookmarkText with $name$
                                // replaced by the bookmark title, and its action goes to page 0
                                // with the default fit type and zoom.
                                newBookmark = root.AddNewChild(_targetPub.PubOptions.PlaceHolderBookmarkText.Replace("$name$", bookmark.Title));
                                newBookmark.Action = bookmarkTarget.CreateActionByPage("GoTo",
                                                                                            0, _linkFitType, 0, 0, 9999999, 9999999,
                                                                                            _linkZoom, string.Empty, 0);
                                newBookmark.Color = System.Convert.ToInt32(bookmark.Color);
                                newBookmark.Flags = System.Convert.ToInt32(bookmark.Style);
                                if (isDest)
                                {
                                    msg = string.Format(msg, bookmark.Action.TargetPath, bookmark.Action.NamedDestination, sourceCounter.PubNode.Name);
                                }
                                else
                                {
                                    msg = string.Format(msg, bookmark.Action.TargetPath, bookmark.Action.TargetPageNumber, sourceCounter.PubNode.Name);
                                }
                            }
                            else
                            {
                                msg += " Skipping this bookmark.";
                                // In this branch newBookmark stays null, so the recursive call
                                // below returns at once and the children are dropped too.
                                if (isDest)
                                {
                                    msg = string.Format(msg, bookmark.Action.TargetPath, bookmark.Action.NamedDestination, sourceCounter.PubNode.Name);
                                }
                                else
                                {
                                    msg = string.Format(msg, bookmark.Action.TargetPath, bookmark.Action.TargetPageNumber, sourceCounter.PubNode.Name);
                                }
                            }
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                        }
                    }
                    else
                    {
                        newBookmark = root.AddNewChild(bookmark.Title);
                        newBookmark.Color = System.Convert.ToInt32(bookmark.Color);
                        newBookmark.Flags = System.Convert.ToInt32(bookmark.Style);
                        //ZOOM Settings - All internal links should inherit zoom from the dest.
                        long width, height, bottom, left, magnification;
                        string actionType, act;
                        IMagnification mag;
                        // GetBookmarkActionInformation decides GoTo, GoToR or Launch, the target
                        // file for remote actions, the view rectangle and the magnification.
                        this.GetBookmarkActionInformation(bookmark, sourceCounter, destinationCounter,
                                                          out width, out height, out bottom, out left,
                                                          out actionType, out act, out mag, out magnification);
                        if (isDest)
                        {
                            // Named destinations are renamed with the destination node so they
                            // match the names the output uses.
                            newBookmark.Action = bookmarkTarget.CreateActionByName(actionType,
                                                                                            this.GetNewNamedDestinationName(destinationCounter.PubNode, dest), act, System.Convert.ToInt32(bookmark.OpenInWindow));
                        }
                        else
                        {
                            // The bookmark's zero-based target page is shifted into the final
                            // output through ConvertDest2PubPage.
                            pageNum = this.ConvertDest2PubPage(destinationCounter, (int)bookmark.Action.TargetPageNumber);
                            // A bookmark with no view rectangle at all gets _paperHeight as its
                            // height.
                            if ((int)height == 0 && (int)width == 0 && (int)bottom == 0 && (int)left == 0)
                                height = _paperHeight;
                           
                            // A final page of zero or below is handled apart: when the bookmark
                            // names a target file and the destination counter starts after page 0,
                            // it is out of range and gets a None action; otherwise it points at
                            // page 0.
                            if ((pageNum == Int32.MinValue) || !(pageNum > 0))
                            {
                                if (!String.IsNullOrWhiteSpace(bookmark.Action.TargetPath)
                                    && destinationCounter.PdfPageNum > 0)
                                {
                                    newBookmark.Action = bookmarkTarget.CreateNoneAction();
                                    msg = "Bookmark target to (File: {0} pg: {1}) from Node: \"{2}\" is out of bound. The bookmark was set to 'None' action. Check if the destination page was correctly set in document splits.";
                                    msg = string.Format(msg, bookmark.Action.TargetPath, bookmark.Action.TargetPageNumber, sourceCounter.PubNode.Name);
                                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                                }
                                else
                                {
                                    newBookmark.Action = bookmarkTarget.CreateActionByPage(actionType,
                                                                                            0, mag.ToString(), (int)left, (int)bottom, (int)width, (int)height,
                                                                                            (int)magnification, act, System.Convert.ToInt32(bookmark.OpenInWindow));
                                }
                            }
                            else
                            {
                                newBookmark.Action = bookmarkTarget.CreateActionByPage(actionType,
                                                                                       pageNum, mag.ToString(), (int)left, (int)bottom, (int)width, (int)height,
                                                                                       (int)magnification, act, System.Convert.ToInt32(bookmark.OpenInWindow));
                            }
                        }
                    }

                    // Recursion runs for every bookmark and places its children under the new
                    // bookmark, which is null for skipped ones.
                    BuildDocumentBookmarkStructure(bookmarkTarget, sourceCounter, ref newBookmark,
                                                    bookmark.ChildCollection as PubBookmarkCollection, pageCounters);
                }
            }
            catch (Exception e)
            {
                msg =
                    "There was an error retrieving bookmarks for node \"{0}\".  Bookmark structure may be ";
                msg += "incomplete.";
                msg = string.Format(msg, sourceCounter.PubNode.Name);
                // Errors are logged at Error severity without a user message, and the bookmarks
                // added so far stay in place.
                _logWriter.Write(msg, e, MessageSeverity.Error, string.Empty);
            }
        }

        /// <summary>
        ///  Creates the required bookmarks for pdfDoc for non-section tables that do not extend left or right (only appears on odd pages if D2S, D2P or D2PD)
        ///  and non-merged tables (place bookmarks at the beginning of each document where the table stamping starts).
        /// </summary>
        /// <param name="bookmarkTarget">Document to add the bookmark to.</param>
        /// <param name="sourceCounter">A counter from the source document.</param>
        /// <param name="root">RootBookmark in the pdfDoc.</param>
        /// <param name="bookmarks">A collection of bookmarks from the internal raster engine output.</param>
        /// <param name="pageCounters">An hashTable of all pagecounters for each bookmark in the pdf.
        /// key is the bookmark being processed, value is the pagecounter it goes to.</param>
        /// <param name="tableNode"></param>
        protected void BuildSectionTableBookmarkStructure(IDocument bookmarkTarget, IPageCounter sourceCounter, ref IBookmark root,
            PubBookmarkCollection bookmarks, Hashtable pageCounters, IPubNode tableNode)
        {
            // Groups table bookmarks by the node they came from: the first bookmark of each node
            // ID adds a parent bookmark titled from DocBookmarkFormat, and every bookmark is
            // placed under the most recently added parent. Children are then built by
            // BuildTableBookmarkStructure, which does not group.
            var msg = string.Empty;
            try
            {
                if (root == null)
                {
                    return;
                }
                var names = new List<long>();
                IBookmark parentBookmark = null;
                foreach (IPubBookmark bookmark in bookmarks)
                {
                    // Every bookmark needs an ITableBookmark entry in pageCounters; otherwise
                    // childBookmark is null, reading NodeId throws, and this level ends through
                    // the catch.
                    ITableBookmark childBookmark = pageCounters[bookmark] as ITableBookmark;
                    // names tracks node IDs that already have a parent bookmark, so each node ID
                    // gets exactly one parent.
                    if (!names.Contains(childBookmark.NodeId))
                    {
                        IPageCounter sourceNodeCounter = _counterMap[childBookmark.NodeId];
                        string title = _targetPub.PubOptions.DocBookmarkFormat;
                        // The title is evaluated against page 1 of the source node's counter,
                        // taken from the counter map by node ID.
                        title = PubVariableEvaluator.EvaluateVariables(title, sourceNodeCounter, 1,
                                                                       this._job,
                                                                       this._targetPub,
                                                                       this._logWriter);
                        if (StringHelper.IsNullOrEmpty(title, true))
                        {
                            msg =
                                "Bookmark title for node {0} is empty.  Check the document bookmark format string.";

                            msg = String.Format(msg, tableNode.Name);
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                        }
                        parentBookmark = root.AddNewChild(title);
                        // The group parent points at page 0 with the default fit type and zoom.
                        parentBookmark.Action = bookmarkTarget.CreateActionByPage("GoTo", 0,
                                                                                  _linkFitType,
                                                                                  0, 0, 9999999, 9999999,
                                                                                  _linkZoom, string.Empty,
                                                                                  0);
                        names.Add(childBookmark.NodeId);
                    }
                    string dest = null;
                    bool isDest = false;
                    IBookmark newBookmark = null;
                    IPageCounter destinationCounter = null;

                    if (bookmark.Action != null)
                    {
                        dest = bookmark.Action.NamedDestination;
                        isDest = bookmark.Action.IsNamedDestination;
                        destinationCounter = childBookmark.PageCounter;
                    }
                    newBookmark = CreateNewBookmark(bookmarkTarget, sourceCounter, ref parentBookmark, destinationCounter, bookmark, childBookmark, pageCounters, isDest, dest);
                    BuildTableBookmarkStructure(bookmarkTarget, sourceCounter, ref newBookmark,
                                                    bookmark.ChildCollection as PubBookmarkCollection, pageCounters, tableNode);
                }
            }
            catch (Exception e)
            {
                msg =
                    "There was an error retrieving bookmarks for node \"{0}\".  Bookmark structure may be ";
                msg += "incomplete.";
                msg = string.Format(msg, sourceCounter.PubNode.Name);
                _logWriter.Write(msg, e, MessageSeverity.Error, string.Empty);
            }
        }

        /// <summary>
        /// Creates the required bookmarks for tables.
        /// </summary>
        /// <param name="bookmarkTarget">Document to add the bookmark to.</param>
        /// <param name="sourceCounter">A counter from the source document.</param>
        /// <param name="root">RootBookmark in the pdfDoc.</param>
        /// <param name="bookmarks">A collection of bookmarks from the internal raster engine output.</param>
        /// <param name="pageCounters">An hashTable of all pagecounters for each bookmark in the pdf.
        /// key is the bookmark being processed, value is the pagecounter it goes to.</param>
        /// <param name="tableNode"></param>
        protected void BuildTableBookmarkStructure(IDocument bookmarkTarget, IPageCounter sourceCounter, ref IBookmark root,
            PubBookmarkCollection bookmarks, Hashtable pageCounters, IPubNode tableNode)
        {
            // Same shape as BuildDocumentBookmarkStructure, but each destination and page come
            // from the bookmark's ITableBookmark in pageCounters, and CreateNewBookmark does the
            // building.
            var msg = string.Empty;
            try
            {
                if (root == null)
                {
                    return;
                }

                foreach (IPubBookmark bookmark in bookmarks)
                {
                    ITableBookmark childBookmark = pageCounters[bookmark] as ITableBookmark;
                    string dest = null;
                    bool isDest = false;
                    IBookmark newBookmark = null;
                    IPageCounter destinationCounter = null;
                    if (bookmark.Action != null)
                    {
                        dest = bookmark.Action.NamedDestination;
                        isDest = bookmark.Action.IsNamedDestination;
                        // The destination is the table bookmark's PageCounter, which
                        // ReconcileTableTargets may have moved to the next document for section
                        // outline nodes.
                        destinationCounter = childBookmark.PageCounter;
                    }
                    newBookmark = CreateNewBookmark(bookmarkTarget, sourceCounter, ref root, destinationCounter, bookmark, childBookmark, pageCounters, isDest, dest);
                    BuildTableBookmarkStructure(bookmarkTarget, sourceCounter, ref newBookmark,
                                                    bookmark.ChildCollection as PubBookmarkCollection, pageCounters, tableNode);
                }
            }
            catch (Exception e)
            {
                msg =
                    "There was an error retrieving bookmarks for node \"{0}\".  Bookmark structure may be ";
                msg += "incomplete.";
                msg = string.Format(msg, sourceCounter.PubNode.Name);
                _logWriter.Write(msg, e, MessageSeverity.Error, string.Empty);
            }
        }

        /// <summary>
        /// Creates a new bookmark in the pdfdocument based off the bookmark, pagecounter, and if it should be a name destination.
        /// </summary>
        /// <param name="bookmarkTarget"></param>
        /// <param name="sourceCounter"></param>
        /// <param name="root"></param>
        /// <param name="destCounter"></param>
        /// <param name="bookmark"></param>
        /// <param name="tableBookmark"></param>
        /// <param name="pageCounters"></param>
        /// <param name="isNamedDest"></param>
        /// <param name="namedDest"></param>
        public IBookmark CreateNewBookmark(IDocument bookmarkTarget, IPageCounter sourceCounter, ref IBookmark root, IPageCounter destCounter, IPubBookmark bookmark,
                                          ITableBookmark tableBookmark, Hashtable pageCounters, bool isNamedDest, string namedDest)
        {
            // Builds one child under root from a bookmark and an already chosen destination
            // counter; every branch adds a child and the new child is returned.
            IBookmark newBookmark = null;
            var msg = string.Empty;
            int pageNum = -1;
            //if destination is null, means no destination action was found
            if (destCounter == null)
            {
                // Without a destination counter, tableBookmark decides the kind: a Web type
                // becomes a web link to its Location, and anything else a None placeholder.
                // tableBookmark must be non-null on this path.
                if (tableBookmark.Type == ActionType.Web)
                {
                    //external web document, cannot resolve
                    newBookmark = root.AddNewChild(bookmark.Title);
                    newBookmark.Action = bookmarkTarget.CreateActionByWebUri(tableBookmark.Location);
                    newBookmark.Color = System.Convert.ToInt32(bookmark.Color);
                    newBookmark.Flags = System.Convert.ToInt32(bookmark.Style);
                }
                else
                {
                    //cannot resolve.
                    msg = "'None' type bookmark '{0}' was found. It will be created as a placeholder.";
                    msg = string.Format(msg, bookmark.Title);
                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                    newBookmark = root.AddNewChild(bookmark.Title);
                    newBookmark.Action = bookmarkTarget.CreateNoneAction();
                    newBookmark.Color = System.Convert.ToInt32(bookmark.Color);
                    newBookmark.Flags = System.Convert.ToInt32(bookmark.Style);
                }
            }
            else
            {
                // The bookmark's own target page is used unless a table bookmark is given, whose
                // DestPage then takes its place.
                pageNum = (int)bookmark.Action.TargetPageNumber;
                if (tableBookmark != null)
                    pageNum = tableBookmark.DestPage;
                newBookmark = root.AddNewChild(bookmark.Title);
                newBookmark.Color = System.Convert.ToInt32(bookmark.Color);
                newBookmark.Flags = System.Convert.ToInt32(bookmark.Style);
                //ZOOM Settings - All internal links should inherit zoom from the dest.
                long width, height, bottom, left, zoom;
                string actionType, act;
                IMagnification mag;
                // The page action below uses _paperWidth, _paperHeight and _linkZoom in place of
                // the width, height and zoom returned here.
                this.GetBookmarkActionInformation(bookmark, sourceCounter, destCounter,
                                                  out width, out height, out bottom, out left,
                                                  out actionType, out act, out mag, out zoom);
                if (isNamedDest)
                {
                    newBookmark.Action = bookmarkTarget.CreateActionByName(actionType,
                                                                           GetNewNamedDestinationName(destCounter.PubNode, namedDest), act, Convert.ToInt32(bookmark.OpenInWindow));
                }
                else
                {
                    try
                    {
                        // The stored page goes through ConvertDest2PubPage, so the action targets
                        // the page's position in the final output.
                        newBookmark.Action = bookmarkTarget.CreateActionByPage(actionType,
                                                                                ConvertDest2PubPage(destCounter, pageNum), mag.ToString(), (int)left, (int)bottom, this._paperWidth, this._paperHeight,
                                                                                this._linkZoom, act, System.Convert.ToInt32(bookmark.OpenInWindow));
                    }
                    catch (Exception e)
                    {
                        // A failure building the page action is logged at debug level and leaves
                        // the bookmark without an action.
                        Log.Debug("CreateNewBookmark", e);
                    }
                }
            }
            return newBookmark;
        }

        /// <summary>
        /// Determines the bookmark information such as dimension, location, zoomlevel, etc based off the passed in bookmark
        /// and pagecounter.
        /// </summary>
        /// <param name="bookmark">Bookmark to find information about.</param>
        /// <param name="sourceCounter"></param>
        /// <param name="destinationCounter">Counter to the bookmarks destination (if it has one).</param>
        /// <param name="width">Out parameter of the width of the dest view.</param>
        /// <param name="height">Out parameter of the height of the dest view.</param>
        /// <param name="bottom">Out parameter of the bottom of the dest view.</param>
        /// <param name="left">Out parameter of the left side of the dest view.</param>
        /// <param name="actionType">Out parameter about the actiontype.</param>
        /// <param name="destination">Out parameter of the destination file for remote actions.</param>
        /// <param name="mag"></param>
        /// <param name="zoom">Out parameter of the zoom level.</param>
        protected void GetBookmarkActionInformation(IPubBookmark bookmark, IPageCounter sourceCounter, IPageCounter destinationCounter, out long width,
                                                    out long height, out long bottom, out long left, out string actionType,
                                                    out string destination, out IMagnification mag, out long zoom)
        {
            // Each rectangle value falls back to 0 when the action has no rectangle.
            width = bookmark.Action.Rectangle != null ? bookmark.Action.Rectangle.Width : 0;
            height = bookmark.Action.Rectangle != null ? bookmark.Action.Rectangle.Height : 0;
            bottom = bookmark.Action.Rectangle != null ? bookmark.Action.Rectangle.Bottom : 0;
            left = bookmark.Action.Rectangle != null ? bookmark.Action.Rectangle.Left : 0;
            // Hybrid publications compare nodes: the same node gives GoTo, another gives GoToR,
            // and a document whose counter marks a non-PDF extension gives Launch. The destination
            // path is empty for GoTo and for outline nodes without a document, and otherwise the
            // relative path from the hybrid publisher; this branch casts this to HybridPublisher.
            if (_targetPub.IsHybrid)
            {
                IPubNode nodeSource = sourceCounter.PubNode;
                IPubNode nodeDest = destinationCounter.PubNode;
                actionType =
                       (nodeDest.ID == nodeSource.ID ? "GoTo" : "GoToR");
                if (nodeDest.GetDocument() != null && destinationCounter.NonPdfFileExtension)
                {
                    actionType = "Launch";
                }
                destination =
                    ((actionType == "GoTo")
                    || (nodeDest is IOutlineNode
                    && nodeDest.GetDocument() == null)) ? string.Empty :
                    ((HybridPublisher)this).GetRelativePath(sourceCounter, destinationCounter);
            }
            else
            {
                // Other publications compare volumes: the same volume gives GoTo, another gives
                // GoToR, whose destination is the sanitized volume name plus ".pdf". This branch
                // casts this to VolumizedPublisher.
                actionType =
                       (destinationCounter.PubNode.Volume.ID == sourceCounter.PubNode.Volume.ID ? "GoTo" : "GoToR");
                destination = actionType == "GoTo" ? string.Empty :
                    ((VolumizedPublisher)this).GetSanitizedVolumeNameForPageCounter(destinationCounter) + ".pdf";
            }
            //ZOOM Settings - All internal links should inherit zoom from the dest.
            if (bookmark.Action.Zoom == 0)
            {
                // A bookmark zoom of 0 means inherit, so the publication's default _linkZoom is
                // used.
                zoom = this._linkZoom;
            }
            else
            {
                zoom = bookmark.Action.Zoom;
            }

            var mag1 =
                GetPubBookmarkAction().TransformPDFMagnificationToVcm(bookmark.Action.IsNamedDestination, _linkFitType, zoom);
            // The bookmark's own magnification is kept when its value lies between 0 and 8 and is
            // not 7; any other value is replaced by one built from the transformed fit type and
            // zoom.
            if ((int)bookmark.Action.Magnification.Value != 7 && (int)bookmark.Action.Magnification.Value <= 8 && (int)bookmark.Action.Magnification.Value >= 0)
                mag = bookmark.Action.Magnification;
            else
            {
                var mag2 = new Magnification(mag1);
                mag = mag2;
            }
        }

        /// <summary>
        /// Retrieves the destination counter for the bookmark and the destination page offset.
        /// </summary>
        /// <param name="sourceCounter">The source pagecounter.</param>
        /// <param name="bookmark">The raster engine bookmark to locate the destination pagecounter for.</param>
        /// <param name="destPage">out parameter, ref'd.</param>
        /// <returns>The destination page counter.</returns>
        protected IPageCounter GetDestPageCounter(IPageCounter sourceCounter, IPubBookmark bookmark, ref int destPage)
        {
            string msg = string.Empty;

            // destPage is reset to -1 first, so a caller sees -1 whenever the method returns early
            // without a counter.
            destPage = -1;

            if (bookmark.Action == null || bookmark.ActionType == ActionType.Web
                || bookmark.ActionType == ActionType.None)
            {
                return null;
            }

            // A version key of -1 is the shared signal that the target file is outside the
            // publication or could not be found.
            var versionKey = GetDestinationDmsVersionKey(sourceCounter, bookmark);

            if (versionKey == -1)
            {
                return null;
            }

            if (bookmark.Action.IsNamedDestination)
            {
                // Named destinations are looked up in the destination file; a failed lookup yields
                // -1.
                destPage =
                    RetrieveNamedDestinationPageNumber(versionKey, bookmark.Action.NamedDestination);
            }
            else
            {
                destPage = System.Convert.ToInt32(bookmark.Action.TargetPageNumber);
                // Launch actions without a page open the target at page index 0.
                if (destPage == -1 && bookmark.ActionType == ActionType.Launch)
                {
                    destPage = 0;
                }
            }

            try
            {
                // Only View actions try the source counter first.
                return this.GetDestPageCounterByVersionID(sourceCounter, versionKey, destPage, bookmark.ActionType == ActionType.View);
            }
            catch (Exception e)
            {
                msg = "There was an error retrieving node for file {0}.  Please check the log for details.";
                msg = String.Format(msg, bookmark.Action.TargetPath);
                _logWriter.Write(e, MessageSeverity.Error, msg);
                return null;
            }
        }

        protected long GetDestinationDmsVersionKey(IPageCounter sourceCounter, IPubBookmark bookmark)
        {

            string msg;
            try
            {
                // Virtual bookmarks use the target rendition key unless it is -1 or the action is
                // View, in which case the source rendition is used; that rendition's version key
                // is returned.
                if (bookmark.IsVirtual)
                {
                    //virtual link
                    var curKey = bookmark.TargetRenditionKey != -1 && bookmark.ActionType != ActionType.View
                                         ? bookmark.TargetRenditionKey
                                         : bookmark.SourceRendition.ID;
                    var versionKey = DmsRenditionService.GetByRenditionKey(curKey).DmsVersionKey;
                    return versionKey.Value;
                }
                else
                {
                    // For physical bookmarks the action type name decides: GoTo stays in the
                    // source document, GoToR and Launch resolve a relative path, and any other
                    // type is logged and returns -1.
                    switch (bookmark.Action.Type.ToString())
                    {
                        case "GoTo":
                            //same source volume, page only is set
                            var soureccounterVersionKey = sourceCounter.PubNode.GetDocument().DmsRendition.DmsVersionKey;
                            return soureccounterVersionKey.Value;
                        case "GoToR":
                        case "Launch":
                            //different volume, need to find the link target in another volume
                            var fixPath = bookmark.Action.TargetPath.Replace("/", "\\");
                            var dmsFile = this.FindRelativeDmsObject(sourceCounter.DmsFile, fixPath);
                            
                            if (dmsFile == null)
                            {
                                return -1;
                            }
                            // now that we have the dms file, we need to convert it into a dmsdocument so we have its version key; otherwise
                            // we wouldn't know the file we've retrieved actually went into the publication at all since we aren't
                            // using publication meta data anymore to do that bookkeeping
                            var pubFileExt = Path.GetExtension(fixPath).Substring(1);
                            var dmsDoc = GetDmsDocumentService().GetByDmsContent(new DmsContent(dmsFile, pubFileExt));
                            if (dmsDoc != null && dmsDoc.DmsVersions != null && dmsDoc.DmsVersions.Count > 0)
                            {
                                // The first version in the document's collection gives the key
                                // that is searched for in the publication.
                                var wouldBeVersionKey = (dmsDoc.DmsVersions as DmsVersionCollection)[0].ID;
                                
                                return wouldBeVersionKey;
                            }

                            msg =
                                "Destination in Node: \"{0}\" from bookmark \"{1}\" links to a file not contained ";
                            msg += "in the publication. This bookmark will not be reflected in the output.";
                            msg = String.Format(msg, sourceCounter.PubNode.Name, bookmark.Title);

                            _logWriter.Write(msg, MessageSeverity.Warning, msg);
                            return -1;
                        default:
                            msg = "Link in Node: \"{0}\" is of type \"{1}\" which is not handled by ";
                            msg += "Publisher. Skipping this navigational element.";

                            msg = String.Format(msg, sourceCounter.PubNode.Name, bookmark.Action.Type.ToString());
                            _logWriter.Write(msg, MessageSeverity.Warning, msg);

                            return -1;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception returns -1; the message names the node and bookmark when the
                // bookmark has a title.
                if (bookmark == null || bookmark.Title == null)
                {
                    msg = "Unexpected exception occurred while retrieving dms version key of bookmark.";
                }
                else
                {
                    msg = "Unexpected exception while retrieving destination dms version key from node \"{0}\" bookmark \"{1}\".";
                    msg = String.Format(msg, sourceCounter.PubNode.Name, bookmark.Title);
                }
                
                _logWriter.Write(msg, e, MessageSeverity.Warning, msg);
                return -1;
            }            
        }

        /// <summary>
        /// Collapses all the bookmarks in the document.
        /// </summary>
        /// <param name="bookmark">Bookmark to start at.</param>
        /// <param name="level">Level at which the bookmarks are collapsed.</param>
        protected void CollapseBookmarksToLevel(IBookmark bookmark, int level)
        {
            // Closes every bookmark whose Indent + 1 equals level and recurses into the others.
            // Example: level 2 closes bookmarks at Indent 1 and walks through the top-level ones;
            // bookmarks below a closed one are not visited.
            for (IBookmark bm = bookmark.FirstChild; bm != null; bm = bm.Next)
            {
                if (bm.Indent + 1 == level)
                {
                    bm.IsOpen = false;
                }
                else
                {
                    this.CollapseBookmarksToLevel(bm, level);
                }
            }
        }

        
        /// <summary>
        /// Adds a font to the document for stamping.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fontFamily"></param>
        /// <param name="docMessage"></param>
        protected void AddFontToPDFDoc(ref IDocument doc, string fontFamily, string docMessage)
        {
            try
            {
                // A failure adding the font is logged as Critical with advice to install it, and a
                // PubException is thrown.
                doc.AddFontForStamp(fontFamily);
            }
            catch (Exception e)
            {
                var msg = "An error occurred while trying to add font {0} to {1}.";
                // An empty description falls back to "the document" in the message.
                if (StringHelper.IsNullOrEmpty(docMessage, true))
                {
                    docMessage = "the document";
                }

                msg = String.Format(msg, fontFamily, docMessage);
                msg += "  Please make sure this font is installed on this server and that the ";
                msg += "font is available to Adobe Acrobat.";
                var message = "Please check the agent log for more information";
                _logWriter.Write(msg, e, MessageSeverity.Critical, msg, message);
                throw new PubException();
            }
        }

        /// <summary>
        /// Method to set the PDF initial view from job settings.
        /// </summary>
        /// <param name="pdfDoc"></param>
        protected void SetPdfInitialView(IDocument pdfDoc)
        {
            // Applies three publication options to how the output opens: the visible panel, the
            // page layout, and the initial magnification, each mapped from the option's display
            // text. Unknown panel and layout text fall back to page only and the default layout.
            switch (_pubOptions.PdfInitialShow)
            {
                case "Bookmarks Panel and Page, if bookmarks are present":
                    // The bookmarks panel is shown only when the document has bookmarks; otherwise
                    // it opens on the page only, as the default does.
                    if (pdfDoc.Bookmark != null && pdfDoc.Bookmark.HasChildren)
                    {
                        pdfDoc.InitialView = 3;
                    }
                    else
                    {
                        pdfDoc.InitialView = 0;
                    }
                    break;
                case "Bookmarks Panel and Page":
                    pdfDoc.InitialView = 3;
                    break;
                case "Pages Panel and Page":
                    pdfDoc.InitialView = 2;
                    break;
                case "Layers Panel and Page":
                    pdfDoc.InitialView = 6;
                    break;
                case "Page Only":
                default:
                    pdfDoc.InitialView = 0;
                    break;
            }

            switch (_pubOptions.PdfInitialPageLayout)
            {
                case "Single Page":
                    pdfDoc.LayoutMode = LayoutMode.SinglePage;
                    break;
                case "Continuous":
                    pdfDoc.LayoutMode = LayoutMode.Continuous;
                    break;
                case "Facing":
                    pdfDoc.LayoutMode = LayoutMode.Facing;
                    break;
                case "Continuous - Facing":
                    pdfDoc.LayoutMode = LayoutMode.ContinuousFacing;
                    break;
                case "Default":
                default:
                    pdfDoc.LayoutMode = LayoutMode.Default;
                    break;
            }

            switch (_pubOptions.PdfInitialMagnification)
            {
                case "Fit Page":
                    pdfDoc.SetMagnification("Fit", 10000, 0);
                    break;
                case "Fit Width":
                    pdfDoc.SetMagnification("FitH", 10000, 0);
                    break;
                case "Fit Visible":
                    pdfDoc.SetMagnification("FitBH", 10000, 0);
                    break;
                case "Default":
                    pdfDoc.SetMagnification("Default", 0, 0);
                    break;
                default:
                    // Any other magnification text is read as a percentage; for example "75%"
                    // gives XYZ with zoom 7500.
                    pdfDoc.SetMagnification("XYZ", ConvertPercentage(_pubOptions.PdfInitialMagnification)*100, 0);
                    break;
            }

            if (_pubOptions.PdfRemovePageThumbnails)
            {
                // Thumbnails are removed after the view settings are applied.
                pdfDoc.DeleteThumbs();
            }
        }

        /// <summary>
        /// Retrieves a pdf document from the dms and returns it in an IDocument.
        /// </summary>
        /// <param name="counter">The counter for the document to be retrieved.</param>
        /// <returns>An IDocument of the document retrieved from the dms.</returns>
        protected IDocument OpenPdfDocumentForCounter(IPageCounter counter)
        {
            // Delegates with nullOnSecurity false, so a secured document throws PubException
            // instead of returning null.
            return this.OpenPdfDocumentForCounter(counter, false);
        }

        /// <summary>
        /// Retrieves a pdf document from the dms and returns it in an IDocument.
        /// </summary>
        /// <param name="counter">The counter for the document to be retrieved.</param>
        /// <param name="nullOnSecurity">If the pdf document has security (restrictions) applied, return null.</param>
        /// <returns>An IDocument of the document retrieved from the dms.</returns>
        protected IDocument OpenPdfDocumentForCounter(IPageCounter counter, bool nullOnSecurity)
        {
            string msg;
            // Opens the counter's local PDF, downloading it from the DMS into a new temporary file
            // when the counter's TempFilePath does not exist yet. The downloaded path is not
            // assigned to the counter here.
            IDocument stampingDocument = CreatePdfDocument();
            string query = null;
            PubDmsHelper dmsHelper = GetPubDmsHelper();
            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "OpenPdfDocumentForCounter"))
                {

                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        // An existing temp file is opened directly, with no DMS call.
                        if (File.Exists(counter.TempFilePath))
                        {
                            //temp file already exists, no need to re-retrieve

                            query = counter.TempFilePath;
                        }
                        else
                        {
                            //no temp file found, need to go retrieve the pdf rendition

                            Log.Debug(String.Format("Didn't have temp document for node \"{0}\". Retrieving.", counter.PubNode.Name));
                            VELTATIA.TRS.Common.Core.Interface.IDocument doc = counter.PubNode.GetDocument();
                            IDmsDocument dmsDoc = doc.DmsDocument;
                            // The file is mapped through the job's user mappings using the
                            // document's Dms, Volume, InitialID and BindVersion; no match fails
                            // the job.
                            DmsFile dmsFile = dmsHelper.GetUserMappingDmsFile(_job, dmsDoc.Dms, dmsDoc.Volume, dmsDoc.InitialID, doc.BindVersion);

                            if (dmsFile == null)
                            {
                                msg = "Node {0}'s PDF document could not be retrieved.  Publishing failed.";
                                msg = String.Format(msg, counter.PubNode.Name);
                                _logWriter.Write(msg, MessageSeverity.Critical, msg);
                                throw new PubException();
                            }                        
                            string cacheIdentifier = "";
                            // Table nodes may use a repository-configured rendition identifier,
                            // TableCustomRendition; a failure reading it is logged and the empty
                            // identifier is kept.
                            if(counter.PubNode is TableNode)
                            {
                                try
                                {
                                    cacheIdentifier = dmsRepositoryCore.GetConfigValue(dmsFile.DmsRepositoryName, "TableCustomRendition");
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("OpenPdfDocumentForCounter throws an exception: Failed to get TableCustomRendition: ", ex);
                                    //ignore
                                }
                            }
                            // An empty content type means no PDF rendition could be found, which
                            // fails the job.
                            var contentType = dmsHelper.GetPDFContentType(doc.DmsRendition, dmsFile, cacheIdentifier);

                            if (StringHelper.IsNullOrEmpty(contentType, true))
                            {
                                msg = "Node {0}'s PDF content type could not be retrieved.  Publishing failed.";
                                msg = String.Format(msg, counter.PubNode.Name);
                                _logWriter.Write(msg, MessageSeverity.Critical, msg);
                                throw new PubException();
                            }
                            VELTATIA.TRS.Pub.Region.Core.Base.Interface.IPublishAgentUtilities utilities = GetPublishAgentUtilities();
                            // Each download gets a new temporary .pdf path from the publish agent
                            // utilities.
                            query = utilities.GetPublisherTempFilePath(".pdf");

                            dmsRepositoryCore.FileGetFileWithContentType(dmsFile, contentType, query);
                        }

                        bool isGood;

                        stampingDocument.Open(query, out isGood);
                        if (isGood || stampingDocument.IsSecurityApplied(1, 1))
                        {
                            if (nullOnSecurity)
                            {
                                return null;
                            }
                            msg =
                                "Node {0}'s PDF document has security encryptions applied to it.  Please remove all encryptions ";
                            msg += "before trying to publish this document. Publishing failed.";
                            msg = String.Format(msg, counter.PubNode.Name);
                            _logWriter.Write(msg, MessageSeverity.Critical, msg);
                            throw new PubException();
                        }

                        return stampingDocument;
                    }
                }
            }
            catch (PubException ex)
            {
                throw ex;
            }
            catch(Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("OpenPdfDocumentForCounter threw exception: ", e);
                }
                throw e;
            }
        }

        /// <summary>
        /// Retrieves a pdf document for the document and returns it in an IDocument.
        /// </summary>
        /// <param name="document">The document to be retrieved.</param>
        /// <returns>An IDocument of the document retrieved from the dms.</returns>
        protected IDocument OpenPdfDocument(VELTATIA.TRS.Common.Core.Interface.IDocument document)
        {
            // Same retrieval as OpenPdfDocumentForCounter, but for a document object and always
            // from the DMS, with no table rendition identifier and no check for an existing
            // temporary file.
            string msg;
            IDocument pdfDoc = CreatePdfDocument();

            IDmsDocument dmsDocument = document.DmsDocument;
            // Mapping uses the document's BindVersion, so the bound version rather than another
            // version is fetched.
            DmsFile dmsFile = GetPubDmsHelper().GetUserMappingDmsFile(_job, dmsDocument.Dms, dmsDocument.Volume, dmsDocument.InitialID, document.BindVersion);

            if (dmsFile == null)
            {
                msg = "Document {0} could not be retrieved.  Publishing failed.";
                msg = String.Format(msg, document.Name);
                _logWriter.Write(msg, MessageSeverity.Critical, msg);
                throw new PubException();
            }

            var contentType = GetPubDmsHelper().GetPDFContentType(document.DmsRendition, dmsFile, "");
            if (StringHelper.IsNullOrEmpty(contentType, true))
            {
                msg = "Document {0}' content type could not be retrieved.  Publishing failed.";
                msg = String.Format(msg, document.Name);
                _logWriter.Write(msg, MessageSeverity.Critical, msg);
                throw new PubException();
            }

            VELTATIA.TRS.Pub.Region.Core.Base.Interface.IPublishAgentUtilities utilities = GetPublishAgentUtilities();
            string query = utilities.GetPublisherTempFilePath(".pdf");

            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "methodname")) 
                {
                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        dmsRepositoryCore.FileGetFileWithContentType(dmsFile, contentType, query);
                    }
                }
            } 
            catch(Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("methodname threw exception: ", e);
                throw;
            }
            bool isGood;

            pdfDoc.Open(query, out isGood);
            if (isGood || pdfDoc.IsSecurityApplied(1, 1))
            {
                msg =
                    "Document {0} has security encryptions applied to it.  Please remove all encryptions ";
                msg += "before trying to publish this document. Publishing failed.";
                msg = String.Format(msg, document.Name);
                _logWriter.Write(msg, MessageSeverity.Critical, msg);
                throw new PubException();
            }

            return pdfDoc;
        }

        /// <summary>
        /// This function saves a pdf document then closes it and then reopens it as a new document
        /// to force the release of the memory.
        /// </summary>
        /// <param name="doc">PDf Document to release.</param>
        /// <param name="tempPath">File path for the temp file.</param>
        protected void ReleaseDocumentMemoryHandles(ref IDocument doc, string tempPath)
        {
            // Swaps doc for a fresh object opened from tempPath: the document is saved there,
            // closed and released, then reopened. Any other variable still referring to the old
            // object afterwards refers to a closed, released one.
            var result = false;
            try
            {
                //Save with some optimization to force a release of the handles
                doc.SaveExLinearize(tempPath, 1, 4, true);
            }
            catch(Exception ex)
            {
                Log.Debug("ReleaseDocumentMemoryHandles", ex);
                // If the linearized save throws, a plain save with the same two numeric arguments
                // is tried; an exception from that save leaves doc open and propagates.
                doc.SaveExVersion(tempPath, 1, 4);
            }

            CloseAndReleasePdfDocument(ref doc);

            //reopen
            doc = CreatePdfDocument();
            doc.Open(tempPath, out result);
            // A failed reopen is only logged at debug level with the stack trace; doc still refers
            // to the new object.
            if (result == false)
            {
                Log.Debug(System.Environment.StackTrace);
            }
        }

        /// <summary>
        /// Force to close the pdf document and to clean up the COM object
        /// </summary>
        /// <param name="doc"></param>
        protected void CloseAndReleasePdfDocument(ref IDocument doc)
        {
            // Close runs first, and the COM reference is released even if Close throws; on normal
            // return the caller's variable is set to null.
            if (doc != null)
            {
                try
                {
                    doc.Close();
                }
                finally
                {
                    //clean up the com object, count=0 is garbage collected, anything greater is hanging
                    int count = Marshal.IsComObject(doc) ? Marshal.ReleaseComObject(doc) : 0;
                    // Marshal.ReleaseComObject returns the remaining reference count, and a
                    // non-COM object counts as 0; a count of 0 is what writes the debug message.
                    if (count == 0)
                    {
                        Log.Debug("Possible hanging reference to pdf document!");
                    }
                }
            }
            doc = null;
        }

        /// <summary>
        /// Force to clean up the pdf text stamping object
        /// </summary>
        /// <param name="text"></param>
        protected void ReleasePdfText(ref IText text)
        {
            // The text object's font is released before its COM reference, and the caller's
            // variable is cleared; a null text is ignored.
            if (text != null)
            {
                text.ReleaseFontFamily();
                //clean up the com object, count=0 is garbage collected, anything greater is hanging
                int count = Marshal.IsComObject(text) ? Marshal.ReleaseComObject(text) : 0;
                if (count == 0)
                {
                    Log.Debug("Possible hanging reference to pdf text object!");
                }
                text = null;
            }
        }

        /// <summary>
        /// Force to clean up the pdf object
        /// </summary>
        /// <param name="annot"></param>
        protected void ReleasePdfAnnotation(ref IAnnotation annot)
        {
            // Same pattern as the other release helpers: release the COM reference when there is
            // one, clear the variable, and ignore null.
            if (annot != null)
            {
                //clean up the com object, count=0 is garbage collected, anything greater is hanging
                int count = Marshal.IsComObject(annot) ? Marshal.ReleaseComObject(annot) : 0;
                if (count == 0)
                {
                    Log.Debug("Possible hanging reference to pdf annotation object!");
                }
                annot = null;
            }
        }

        /// <summary>
        /// Force to clean up the pdf object
        /// </summary>
        /// <param name="action"></param>
        protected void ReleasePdfAction(ref IAction action)
        {
            // The action reference is released and cleared so callers cannot reuse it after
            // release.
            if (action != null)
            {
                //clean up the com object, count=0 is garbage collected, anything greater is hanging
                int count = Marshal.IsComObject(action) ? Marshal.ReleaseComObject(action) : 0;
                if (count == 0)
                {
                    Log.Debug("Possible hanging refereence to pdf action object!");
                }
                action = null;
            }
        }

        /// <summary>
        /// Force to clean up the pdf page object
        /// </summary>
        /// <param name="page"></param>
        protected void ReleasePdfPage(ref IPage page)
        {
            if (page != null)
            {
                // The page is closed before its COM reference is released.
                page.Close();
                //clean up the com object, count=0 is garbage collected, anything greater is hanging
                int count = Marshal.IsComObject(page) ? Marshal.ReleaseComObject(page) : 0;
                if (count == 0)
                {
                    Log.Debug("Possible hanging refereence to pdf page object!");
                }
                page = null;
            }
        }

        /// <summary>
        /// Force to clean up the general com object (connected to the pdf page object) we are using
        /// </summary>
        /// <param name="obj"></param>
        protected void ReleaseComObject(ref object obj)
        {
            // Works on any object; for a non-COM object it writes the debug message and clears the
            // variable.
            if (obj != null)
            {
                //clean up the com object, count=0 is garbage collected, anything greater is hanging
                int count = Marshal.IsComObject(obj) ? Marshal.ReleaseComObject(obj) : 0;
                if (count == 0)
                {
                    Log.Debug("Possible hanging refereence to com object!");
                }
                obj = null;
            }
        }

        /// <summary>
        /// Force to clean up pdf named destination object
        /// </summary>
        /// <param name="dest"></param>
        protected void ReleaseNamedDestination(ref INamedDestination dest)
        {
            // Used for the named destination objects read while building the name-to-page tables.
            if (dest != null)
            {
                //clean up the com object, count=0 is garbage collected, anything greater is hanging
                int count = Marshal.IsComObject(dest) ? Marshal.ReleaseComObject(dest) : 0;
                if (count == 0)
                {
                    Log.Debug("Possible hanging reference to pdf named destination object!");
                }
                dest = null;
            }
        }

        /// <summary>
        /// Force to clean up the pdf bookmark object
        /// </summary>
        /// <param name="bkmk"></param>
        protected void ReleasePdfBookmark(ref IBookmark bkmk)
        {
            if (bkmk != null)
            {
                //clean up the com object, count=0 is garbage collected, anything greater is hanging
                int count = Marshal.IsComObject(bkmk) ? Marshal.ReleaseComObject(bkmk) : 0;
                if (count == 0)
                {
                    Log.Debug("Possible hanging reference to pdf bookmark object!");
                }
                bkmk = null;
            }
        }

        /// <summary>
        /// Creates an error message for an a non-existent PDF bookmarkl.
        /// </summary>
        /// <param name="bookmark"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        protected string CreatePDFBookmarkError(IPubNode node, IBookmark bookmark)
        {
            string msg;
            // Reads the action once and builds the message from whichever of Location and
            // Destination are present; if building the message throws, a shorter message with only
            // the node name is used.
            var action = bookmark.Action;
            try
            {
                if (action == null)
                {
                    msg =
                        "Bookmark target from (Node: {0} Bookmark Name:{1})  is not found within the publication.";
                    msg = String.Format(msg, node.Name, bookmark.Text);
                }
                else if (action.Destination != null && action.Location != null)
                {
                    msg =
                        "Bookmark target to (File: {0} pg: {1}) from (Node: {2} Bookmark Name:{3})  is not found within the publication.";
                    msg = String.Format(msg, action.Location, action.Destination, node.Name, bookmark.Text);
                }
                else if (action.Location != null)
                {
                    msg =
                        "Bookmark target to (Location: {0}) from (Node: {1} Bookmark Name:{2})  is not found within the publication.";
                    msg = String.Format(msg, action.Location, node.Name, bookmark.Text);
                }
                else if (action.Destination != null)
                {
                    msg =
                        "Bookmark target to (Destination: {0}) from (Node: {1} Bookmark Name:{2})  is not found within the publication.";
                    msg = String.Format(msg, action.Destination, node.Name, bookmark.Text);
                }
                else
                {
                    msg =
                        "Bookmark target from (Node: {0} Bookmark Name:{1})  is not found within the publication.";
                    msg = String.Format(msg, node.Name, bookmark.Text);
                }
            }
            catch
            {
                //bookmark has gone NULL
                msg =
                    "Bookmark target from (Node: {0}) is not found within the publication.";
                msg = String.Format(msg, node.Name);
            }
            return msg;
        }

        /// <summary>
        /// Creates an error message for a non-existent PDF link.
        /// </summary>
        /// <param name="pdfAction"></param>
        /// <param name="node"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        protected string CreatePDFLinkError(IAction pdfAction, IPubNode node, int pageNumber)
        {
            // Four message shapes, depending on whether the action has a Location, a Destination,
            // both, or neither; any exception while reading them falls back to the node-and-page
            // form.
            string msg;
            try
            {
                if (pdfAction == null)
                {
                    msg =
                        "Link target from (Node: {0} pg: {1})  is not found within the publication.";
                    msg = String.Format(msg, node.Name, pageNumber.ToString());
                }
                else if (pdfAction.Destination != null && pdfAction.Location != null)
                {
                    msg =
                        "Link target to (File: {0} pg: {1}) from (Node: {2} pg: {3})  is not found within the publication.";
                    msg = String.Format(msg, pdfAction.Location, pdfAction.Destination, node.Name,
                                         pageNumber.ToString());
                }
                else if (pdfAction.Location != null)
                {
                    msg =
                        "Link target to (Location: {0}) from (Node: {1} pg: {2})  is not found within the publication.";
                    msg = String.Format(msg, pdfAction.Location, node.Name, pageNumber.ToString());
                }
                else if (pdfAction.Destination != null)
                {
                    msg =
                        "Link target to (Destination: {0}) from (Node: {1} pg: {2})  is not found within the publication.";
                    msg = String.Format(msg, pdfAction.Destination, node.Name, pageNumber.ToString());
                }
                else
                {
                    msg =
                        "Link target from (Node: {0} pg: {1})  is not found within the publication.";
                    msg = String.Format(msg, node.Name, pageNumber.ToString());
                }
            }
            catch
            {
                msg =
                    "Link target from (Node: {0} pg: {1})  is not found within the publication.";
                msg = String.Format(msg, node.Name, pageNumber.ToString());
            }
            return msg;
        }

        /// <summary>
        /// Calculates the content type, file extension, and MIME type of a node based on the node's document rendition. 
        /// </summary>
        /// <param name="counter">The pagecounter containing the node.</param>
        protected void SetContentType(IPageCounter counter)
        {
            // Sets the counter's ContentType and FileExtension from the node's rendition. Table
            // nodes and nodes without a rendition get pdf, except that a table's rendition content
            // type replaces the content type when present; other nodes prefer the version's PDF
            // rendition and ask the repository for the extension.
            IPubNode curNode = counter.PubNode;
            IDmsRendition docRendition = curNode.DmsRendition;

            // If we don't have a rendition yet, this is probably a TableNode, thus doesn't have content type. so set it to default PDF
            if (curNode is ITableNode || docRendition == null)
            {
                counter.FileExtension = "pdf";
                counter.ContentType = "pdf";

                if(docRendition != null)
                {
                    counter.ContentType = docRendition.ContentType;
                }
            }
            else //We first assume that the rendition is a PDF rendition, and try to get its content type to start with..
            {
                try
                {
                    // A non-PDF rendition is swapped for its version's PDF rendition when one
                    // exists, so the counter describes the PDF.
                    if (!docRendition.IsPdf && docRendition.Version.PdfDmsRendition != null)
                        docRendition = docRendition.Version.PdfDmsRendition;
                    counter.ContentType = docRendition.ContentType;

                    var endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(docRendition.Dms);
                    // The description passed to the repository joins the rendition's DMS, volume
                    // and content type with " | ".
                    var fileAttributesStr = String.Format("{0} | {1} | {2}", docRendition.Dms, docRendition.Volume, docRendition.ContentType);
                    using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "SetContentType"))
                    {
                        using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                        {
                            DmsFile curFile =
                                GetPubDmsHelper().GetUserMappingDmsFile(_job, docRendition);

                            DmsVolume curVol = null;
                            if (curFile != null)
                                curVol = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(curFile.FullPath);

                            // The repository chooses the extension from the endpoint, the shared
                            // _fileExtLookup table, both content types, the file and its volume.
                            counter.FileExtension = dmsRepositoryCore.SetContentType4Counter(endPoint, _fileExtLookup,
                                                                                             counter.ContentType, docRendition.ContentType, curFile, curVol,
                                                                                             fileAttributesStr, 
                                                                                             docRendition.Volume);
                        }
                    }
                }
                catch (Exception e)
                {
                    var msg = "An error occurred while trying to get the file extension for node {0}.";
                    msg += "  Please make sure that user mappings are present for this node's source.";
                    msg += "  Since content type could not be obtained for the node, it is assumed ";
                    msg += "to be a PDF document.";
                    msg = String.Format(msg, curNode.Name);
                    _logWriter.Write(msg, e, MessageSeverity.Warning, msg);

                    // Any failure falls back to pdf for both values, after a warning asking for
                    // user mappings.
                    counter.ContentType = "pdf";
                    counter.FileExtension = "pdf";
                }
            }
        }

        /// <summary>
        /// This function converts the text that should be a percentage (i.e. "75%") to
        /// an integer.
        /// </summary>
        /// <param name="text">Text to be converted.</param>
        /// <returns>Actual integer found in text.</returns>
        protected int ConvertPercentage(string text)
        {
            //use int to make sure we only fetch from the text up to the percent sign
            var idxPercent = text.IndexOf('%');
            // Text is cut at the first % only when the sign is not the first character, then
            // trimmed and parsed. Example: " 75% " becomes "75" and returns 75; "120" without a
            // sign returns 120.
            if (idxPercent > 0)
            {
                text = text.Substring(0, idxPercent);
            }
            text = text.Trim();
            return System.Convert.ToInt32(text);
        }

        /// <summary>
        /// Convenience method to retrieve the start and end pages based off a node and node document.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeDoc"></param>
        /// <param name="startPage"></param>
        /// <param name="endPage"></param>
        protected void RetrieveStartAndEndPages(IPubNode node, IDocument nodeDoc, ref int startPage, ref int endPage)
        {
            // Only split documents change the range; for others startPage and endPage keep the
            // caller's values. The range is clamped to page 1 and the document's page count, and
            // endPage is raised to startPage if it fell below. Example: StartPage 0 and EndPage 50
            // on a 40-page file give 1 to 40; EndPage 0 gives 1 to 1.
            if (node.GetDocument() != null && node.GetDocument().IsSplit)
            {
                VELTATIA.TRS.Common.Core.Interface.IDocument doc = node.GetDocument();
                startPage = Math.Max(doc.StartPage, 1);
                endPage = Math.Min(doc.EndPage, nodeDoc.PageCount);
                endPage = Math.Max(endPage, startPage);
            }
        }

        /// <summary>
        /// Helper method for converting the original destination 0 based page to a publication's final 0 based page offset.
        /// </summary>
        /// <param name="counter"></param>
        /// <param name="origDestPageIndex"></param>
        /// <returns></returns>
        protected virtual int ConvertDest2PubPage(IPageCounter counter, int origDestPageIndex)
        {
            // Adds the counter's starting PDF page and link page counter, removes its document
            // page offset, and adds the original index. Example: PdfPageNum 10, LinkPageCounter 2,
            // DocPageOffset 3 and index 4 give 13.
            return counter.PdfPageNum + counter.LinkPageCounter - counter.DocPageOffset + origDestPageIndex;
        }

        /// <summary>
        /// Goes through each node in the list and create a hashtable step
        /// so that files can be looked up by their dms physical id 
        /// </summary>
        protected void CreateFileLookupHashTables()
        {
            // Builds the two indexes every destination lookup uses, both mapping to lists of node
            // IDs: _filePathLookup by reference path, and _fileIDLookup by DMS version key. A file
            // split across several nodes yields one key with several IDs in _nodeList order. Both
            // tables must exist before this runs.
            foreach (IPubNode curNode in _nodeList)
            {
                IDmsRendition docRendition = GetNodesDmsObject(curNode);
                if (docRendition != null)
                {
                    ArrayList curList;
                    // Keys are lower-cased with forward slashes turned into backslashes; for
                    // example "/Vol/Dir/A.PDF" becomes "\vol\dir\a.pdf".
                    string curKey = docRendition.ReferencePath.ToLower();
                    curKey = curKey.Replace("/", "\\");
                    if (_filePathLookup.ContainsKey(curKey))
                    {
                        curList = _filePathLookup[curKey] as ArrayList;

                        curList.Add(curNode.ID);
                        _filePathLookup[curKey] = curList;
                    }
                    else
                    {
                        curList = new ArrayList();
                        curList.Add(curNode.ID);
                        _filePathLookup.Add(curKey, curList);
                    }

                    //also add the lookup to the volume hash table
                    if (_fileIDLookup.ContainsKey(docRendition.DmsVersionKey.Value))
                    {
                        curList = _fileIDLookup[docRendition.DmsVersionKey.Value] as ArrayList;

                        curList.Add(curNode.ID);
                        _fileIDLookup[docRendition.DmsVersionKey.Value] = curList;
                    }
                    else
                    {
                        curList = new ArrayList();
                        curList.Add(curNode.ID);
                        _fileIDLookup.Add(docRendition.DmsVersionKey.Value, curList);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve a pdf document using the reference path from the dms.
        /// </summary>
        /// <param name="dmsFile"></param>
        /// <param name="refPath">refpath for the dms file</param>
        protected IDocument RetrievePdfDocumentFromReferencePath(DmsFile dmsFile, string refPath)
        {
            // Opens a PDF for a reference path, trying three sources in turn: a file already
            // fetched for this path through _retrievedFiles, a split node's existing temp file,
            // and finally a fresh DMS download. A path that belongs to no node returns null, as
            // does any exception.
            try
            {
                bool returnVal;
                var lookupIndex = refPath.ToLower();
                lookupIndex = lookupIndex.Replace("/", "\\");
                IDocument tempDoc = CreatePdfDocument();
                string tempPath = string.Empty;
                if (_retrievedFiles.ContainsKey(lookupIndex))
                {
                    tempPath = _retrievedFiles[lookupIndex].ToString();
                }

                // On a cache miss tempPath is empty, File.Exists is false, and the search
                // continues.
                if (File.Exists(tempPath))
                {
                    tempDoc.Open(tempPath, out returnVal);
                    return tempDoc;
                }

                //none found, open the file
                IPageCounter pgCounter;
                ArrayList nodeIds = GetAllSplitsNodeIds(refPath);
                // No node IDs means the target is outside the publication, so nothing is
                // downloaded.
                if (nodeIds == null || nodeIds.Count == 0)
                {
                    return null;
                }
                foreach (long id in nodeIds)
                {
                    pgCounter = _counterMap[id];
                    if (pgCounter.TempFilePath != null && pgCounter.TempFilePath.Length > 0
                        && File.Exists(pgCounter.TempFilePath))
                    {
                        tempDoc.Open(pgCounter.TempFilePath, out returnVal);
                        // The temp path is remembered under the normalised reference path so later
                        // calls reopen the same file.
                        _retrievedFiles.Add(lookupIndex, pgCounter.TempFilePath);
                        return tempDoc;
                    }
                }

                var contentType = GetPubDmsHelper().GetPDFContentType(null, dmsFile, "");
                VELTATIA.TRS.Pub.Region.Core.Base.Interface.IPublishAgentUtilities utilities = GetPublishAgentUtilities();
                var pdfFilePath = utilities.GetPublisherTempFilePath(".pdf");

                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "RetrievePdfDocumentFromReferencePath"))
                {
                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        dmsRepositoryCore.FileGetFileWithContentType(dmsFile, contentType, pdfFilePath);
                    }
                }

                tempDoc.Open(pdfFilePath, out returnVal);
                if (returnVal == false)
                {
                    Log.Debug(System.Environment.StackTrace);
                }
                // A downloaded file is cached the same way, even when Open reported failure.
                _retrievedFiles.Add(lookupIndex, pdfFilePath);
                return tempDoc;
            }
            catch (Exception e)
            {
                Log.Debug("Error retrieving file.\n\n" + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Search for any page counter (it's a potential splitted one or not) matched this dms file's version key.
        /// </summary>
        /// <param name="dmsVersionKey">dms file version key that the splitted file is located at</param>
        /// <returns>the first page counter whose unused pages were not deleted</returns>
        private IPageCounter SearchSplitPageCounter(long dmsVersionKey)
        {
            // Callers must check _fileIDLookup.ContainsKey first. The method returns the counter
            // of the first node, in list order, whose unused pages have not been deleted, or null
            // if every one has.
            var ids = _fileIDLookup[dmsVersionKey] as ArrayList;

            foreach (long nodeId in ids)
            {
                var pgCounter = _counterMap[nodeId];
                if (!pgCounter.IsUnusedPageDeleted)
                {
                    return pgCounter;
                }
            }

            return null;
        }

        /// <summary>
        /// Begin named destination retrieval and processing for a given pdf file.
        /// </summary>
        /// <param name="dmsVersionKey"></param>
        /// <param name="namedDest">named destination string value pair key</param>
        protected int RetrieveNamedDestinationPageNumber(long dmsVersionKey, string namedDest)
        {
            // Three ways to reach the destination file: a known split counter with a temp file
            // opens that file; a known counter without one maps its PDF rendition to a DMS file;
            // an unknown version key is fetched from the version service and its PDF rendition
            // mapped. The last two go through the DmsFile overload, which reuses downloaded files.
            IPageCounter counter = _fileIDLookup.ContainsKey(dmsVersionKey) ? SearchSplitPageCounter(dmsVersionKey) : null;
            if (counter != null)
            {
                //most likely a split file
                if (!StringHelper.IsNullOrEmpty(counter.TempFilePath, true) && File.Exists(counter.TempFilePath))
                {
                    return RetrieveNamedDestinationPageNumber(counter.TempFilePath, namedDest);
                }

                //splits don't have a temp path, but the DMS and the repo can locate it based on the dmsVersionkey
                var dmsRendition = counter.PubNode.PDFDmsRendition;
                DmsFile dmsFile = GetPubDmsHelper().GetUserMappingDmsFile(
                    _job,
                    dmsRendition.Dms,
                    dmsRendition.Volume,
                    dmsRendition.InitialID,
                    dmsRendition.VersionLabel);
                
                return RetrieveNamedDestinationPageNumber(dmsFile, namedDest);
            }
            else
            {   //not found in the hashtable, look it up
                var dmsVersion = GetDmsVersionService().GetByVersionKey(dmsVersionKey);                
                var dmsRendition = dmsVersion.PdfDmsRendition;                                
                
                DmsFile dmsFile = GetPubDmsHelper().GetUserMappingDmsFile(
                    _job,
                    dmsRendition.Dms,
                    dmsRendition.Volume,
                    dmsRendition.InitialID,
                    dmsRendition.VersionLabel);
                return RetrieveNamedDestinationPageNumber(dmsFile, namedDest);
            }
        }

        /// <summary>
        /// Begin named destination retrieval and processing for a given pdf file.
        /// </summary>
        /// <param name="localPdfFilePath"></param>
        /// <param name="namedDest">named destination string value pair key</param>
        protected int RetrieveNamedDestinationPageNumber(string localPdfFilePath, string namedDest)
        {
            IDocument destDoc = null;

            try
            {
                destDoc = CreatePdfDocument();
                bool res;

                // Open failures are only logged; ResolveName is still attempted, and any exception
                // from it returns -1.
                destDoc.Open(localPdfFilePath, out res);
                if (res == false)
                {
                    Log.Debug(System.Environment.StackTrace);
                }
                return destDoc.ResolveName(namedDest);
            }
            catch (Exception e)
            {
                //transient rendition in purge, gracefully set the page to -1
                Log.Debug("Failed to retrieve named destination page\n\n" + e.Message, e);
                return -1;
            }
            finally
            {
                // The document is released on every path, including the -1 path.
                CloseAndReleasePdfDocument(ref destDoc);
            }
        }

        /// <summary>
        /// Begin named destination retrieval and processing for a given pdf file.
        /// </summary>
        /// <param name="dmsFile"></param>
        /// <param name="namedDest">named destination string value pair key</param>
        protected int RetrieveNamedDestinationPageNumber(DmsFile dmsFile, string namedDest)
        {
            string msg;

            IDocument destDoc = null;
            try
            {
                // Reuses RetrievePdfDocumentFromReferencePath, so a file already downloaded or
                // held by a split node is not fetched again. A null document logs Info and returns
                // -1, while exceptions are rethrown.
                destDoc = RetrievePdfDocumentFromReferencePath(dmsFile, dmsFile.FullPath);

                if (destDoc != null)
                {
                    return destDoc.ResolveName(namedDest);
                }

                msg = "Couldn't resolve named destination for file '{0}' with destination '{1}'.";
                msg = String.Format(msg, dmsFile.FullPath, namedDest);
                _logWriter.Write(msg, MessageSeverity.Info, msg);
                return -1;
            }
            catch (Exception e)
            {
                Log.Debug("Failed to retrieve named destination page\n\n" + e.Message, e);
                throw;
            }
            finally
            {
                CloseAndReleasePdfDocument(ref destDoc);
            }
        }

        /// <summary>
        /// Remove any invalid chars from a path 
        /// and replaces with a valid char defined in config.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="outputFolder"></param>
        protected string ReplaceInvalidDmsChars(string path, DmsFolder outputFolder)
        {
            // Invalid characters come from the output folder's repository properties. Each pass
            // replaces every occurrence of the first bad character found and searches again, so
            // "a:b/c" with ':' and '/' invalid and '-' as replacement becomes "a-b-c". The loop
            // ends only if _invalidPathReplacementChar is not itself invalid; the result is
            // trimmed.
            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "ReplaceInvalidDmsChars")) 
                {
                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        var repo = dmsRepositoryCore;
                        var invalidChars = repo.RepositoryPropertieses[outputFolder.DmsRepositoryName].InvalidNameChars.ToArray();

                        int idxBadChar = path.IndexOfAny(invalidChars);


                        while (idxBadChar != -1)
                        {
                            path = path.Replace(path[idxBadChar], _invalidPathReplacementChar);
                            idxBadChar = path.IndexOfAny(invalidChars);
                        }
                        return path.Trim();
                    }
                }
            }
            catch(Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("ReplaceInvalidDmsChars threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// Helps in determining if a string is a number or not 
        /// </summary>
        /// <param name="s">The string you dont know if its a number or not</param>
        /// <param name="numStyle">The numeric style you want to check for</param>
        /// <returns>True if the string is a number false if it is not.</returns>
        protected static bool StringIsNumeric(string s, NumberStyles numStyle)
        {
            // Uses the current culture and the given style; with NumberStyles.Integer, "12" is
            // numeric while "12.5" and "sec2" are not.
            double numVal = -1;

            return (Double.TryParse(s, numStyle, CultureInfo.CurrentCulture, out numVal));
        }

        /// <summary>
        /// Determines if a destination pdfpage is within a pagecounter's pdf doc bounds.
        /// </summary>
        /// <param name="pageInDocument"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        protected bool DestinationIsInCounter(int pageInDocument, IPageCounter counter)
        {
            // pageInDocument is zero-based, while StartPage and EndPage are one-based; for example
            // StartPage 3 and EndPage 5 cover indexes 2 to 4. A document with StartPage and
            // EndPage both 0 or less covers every page. Table nodes always match, and other node
            // types never do.
            switch (counter.PubNode.NodeType)
            {
                case NodeType.Document:
                case NodeType.Outline:
                    VELTATIA.TRS.Common.Core.Interface.IDocument doc = counter.PubNode.GetDocument();

                    if (doc == null)
                    {
                        //double check
                        return false;
                    }
                    return (pageInDocument >= doc.StartPage - 1 && pageInDocument <= doc.EndPage - 1)
                             || (doc.StartPage <= 0 && !(doc.EndPage > 0));
                case NodeType.Table:
                    return true;
            }
            Log.Debug("This shouldn't happen...");
            return false;
        }

        /// <summary>
        /// Gets the new name destination name.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="destName"></param>
        /// <returns></returns>
        protected string GetNewNamedDestinationName(IPubNode node, string destName)
        {
            // Volume output keeps names unchanged; any other output prefixes them with volume and
            // node, so "sec2" in node "Intro" of volume "Vol 1" becomes "Vol 1 - Intro - sec2".
            // Any exception returns the name unchanged.
            try
            {
                //because of page centering when generating named destinations, the output type of the target node's
                //volume matters naming.
                if (_targetPub.PubOptions.OutputType == OutputType.Volume)
                {
                    return destName;
                }
                string path = "{0} - {1} - {2}";
                return string.Format(path, node.Volume.Name, node.Name, destName);
            }
            catch (Exception e)
            {
                Log.Debug("GetNewNamedDestinationName", e);
                return destName;
            }
        }

        /// <summary>
        /// Gets a new temporary file path for the publish agent.
        /// </summary>
        protected string GetTempFileNameForPubAgent()
        {

            VELTATIA.TRS.Pub.Region.Core.Base.Interface.IPublishAgentUtilities util = GetPublishAgentUtilities();
            // Each call asks the utilities for a new path with a .tmp extension.
            return util.GetPublisherTempFilePath(".tmp");
        }

        /// <summary>
        /// Retrieves the compcode used (location) for TOC meta-data. 
        /// </summary>
        protected string GetCompCode()
        {
            // Fixed value written as the table metadata at the end of ReconcileTableTargets.
            return "143CP";
        }

        /// <summary>
        /// Gets the dms rendition for a node. (If the location is empty
        /// The dms rendition is null)
        /// </summary>
        /// <param name="node"></param>
        protected IDmsRendition GetNodesDmsObject(IPubNode node)
        {
            try
            {
                // Each node type keeps its rendition in a different place: cover pages in the
                // publication's cover page, node covers and outlines only when they have a
                // document, documents in their document, tables in their PDF content. Other types
                // return null, and an exception is logged as Critical and also returns null.
                switch (node.NodeType)
                {
                    case NodeType.Cover:
                        return _targetPub.CoverPage.Document;
                    case NodeType.NodeCover:
                        if ((node as INodeCoverPageNode).CoverPage != null)
                        {
                            return (node as INodeCoverPageNode).CoverPage.Document;
                        }
                        return null;
                    case NodeType.Document:
                        return (node as IDocumentNode).Document.DmsRendition;
                    case NodeType.Table:
                        return (node as ITableNode).TableContent.PdfDocument;
                    case NodeType.Outline:
                        if ((node as IOutlineNode).Document != null)
                        {
                            return (node as IOutlineNode).Document.DmsRendition;
                        }
                        return null;
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                string msg = "Could not retrieve document for node {0}. No DmsRendition was found. Error Message:{1}";
                msg = string.Format(msg, node.Name, e.Message);
                _logWriter.Write(msg, e, MessageSeverity.Critical, msg);
                return null;
            }
        }

        /// <summary>
        /// Finds a IPubNode using its ID.
        /// </summary>
        /// <param name="nodeKey"></param>
        /// <returns></returns>
        protected IPubNode FindNodeByKey(long nodeKey)
        {
            // Tries the page counter map first and falls back to a linear scan of _nodeList, so a
            // node without a counter can still be found; returns null when neither has the ID.
            var counter = _counterMap[nodeKey];
            if (counter != null)
            {
                return counter.PubNode;
            }

            for (int pos = 0; pos < _nodeList.Count; pos++)
            {
                IPubNode temp = _nodeList[pos] as IPubNode;
                if (temp.ID == nodeKey)
                {
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// Given a DmsFile and a relative path, relative to the DmsFile,
        /// return the DmsFile pointed to by the relative path.
        /// </summary>
        /// <param name="sourceFile">specifies the DmsFile to use as the base DmsFile in resolving destinations</param>
        /// <param name="relativePath">specifies the relative path used in resolving the destination DmsFile</param>
        /// <returns>returns the DmsFile pointed to by the relative path. A null return value is possible.</returns>
        protected DmsFile FindRelativeDmsObject(DmsFile sourceFile, string relativePath)
        {
            try
            {
                // A non-empty endpoint from the relative path marks a path that names its own
                // volume; otherwise the path is resolved relative to the source file's folder.
                var endPoint = GetServiceHelper().DmsManager.GetEndPointFromRelativePath(relativePath);
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "FindRelativeDmsObject")) {
                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        DmsFolder parentFolder =
                            dmsRepositoryCore.ObjectGetParent(sourceFile) as DmsFolder;

                        if (endPoint != string.Empty && endPoint != null)
                        {
                            //we are dealing with a UNC path
                            if (relativePath.StartsWith(@"\\"))
                            {
                                relativePath = relativePath.Remove(0, 2);
                            }
                            else
                            {
                                relativePath = relativePath.Remove(0, 1);
                            }
                            // Example: "\\vol1\dir\a.pdf" loses its two leading backslashes, so
                            // volName is "\\vol1" and the file ID passed on is "\dir\a.pdf" at
                            // version "1.0".
                            var volName = @"\\" + relativePath.Substring(0, relativePath.IndexOf(@"\"));
                            var vol = dmsRepositoryCore.GetVolume(endPoint, volName);
                            return GetPubDmsHelper().GetUserMappingDmsFile(this._job,
                                GetServiceHelper().DmsManager.GetDriverName(vol.DmsRepositoryName), //get driver name only
                                vol.Name, relativePath.Substring(relativePath.IndexOf(@"\")), "1.0");
                        }
                        else
                        {
                            try
                            {
                                // Each leading ..\ moves one folder up and removes three
                                // characters. Example: a source file in \A\B with "..\C\x.pdf"
                                // starts at B, moves to A, and looks up "C\x.pdf" there.
                                while (relativePath.StartsWith(@"..\") && parentFolder != null)
                                {
                                    parentFolder = dmsRepositoryCore.ObjectGetParent(parentFolder) as DmsFolder;
                                    relativePath = relativePath.Substring(3);
                                }

                                // Climbing past the top leaves parentFolder null; the remaining
                                // ..\ prefixes are dropped and the path is resolved from the
                                // volume root.
                                if (parentFolder == null)
                                {
                                    while (relativePath.StartsWith(@"..\"))
                                    {
                                        // Remove everything before pdfCom volume
                                        relativePath = relativePath.Substring(3);
                                    }

                                    //Redundant to the parent, but a good fallback.
                                    var vol = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(sourceFile.FullPath);
                                    return dmsRepositoryCore.VolumeGetDmsObjectFromID(vol, @"\" + relativePath) as DmsFile;

                                }

                                else
                                {
                                    DmsVolume parentFolderVol =
                                        GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(parentFolder.FullPath);

                               
                                    // The lookup asks for the first content type the volume maps
                                    // to the pdf extension.
                                    return dmsRepositoryCore.FolderGetDmsFileFromPath(parentFolder, relativePath, dmsRepositoryCore.VolumeDosExt2ContentType(parentFolderVol, "pdf")[0]);

                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure in the relative walk retries once from the source
                                // file's volume root.
                                Log.Debug("FindRelativeDmsObject::retry after", e);
                                while (relativePath.StartsWith(@"..\"))
                                {
                                    // Remove everything before pdfCom volume
                                    relativePath = relativePath.Substring(3);
                                }
                                
                                var curVol =
                                        GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(sourceFile.FullPath);

                                return dmsRepositoryCore.VolumeGetDmsObjectFromID(curVol, @"\" + relativePath) as DmsFile;

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("FindRelativeDmsObject threw exception: ", e);
                }
                // Errors from the outer block are logged when enabled and rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Uses the information in a PDF Action to determine the page counter for the destination and page.
        /// </summary>
        /// <param name="sourceCounter">The source page counter that the action came from.</param>
        /// <param name="pdfAction">The PDF action to retrieve the page counter for.</param>
        /// <param name="destPage">The destination page found within the page counter.</param>
        /// <returns>The page counter of the destination.</returns>
        protected IPageCounter GetDestPageCounterByAction(IPageCounter sourceCounter, IAction pdfAction,
                                                       ref int destPage)
        {
            // Resolves a link's destination from its PDF action subtype and fills destPage with
            // the zero-based target page. A null action or an unhandled subtype returns null.
            if (pdfAction == null)
            {
                return null;
            }

            IPageCounter destPgCounter = null;

            string actionType = pdfAction.SubType;
            
            switch (actionType)
            {
                case "GoTo":
                    //same source volume, page only
                    if (pdfAction.HasNamedDest)
                    {
                        // Named destinations are read once per file into _namedDestinationLookup,
                        // a table from name to page keyed by the lower-cased file path; later
                        // links in the same file reuse it.
                        var tempFilePath = sourceCounter.TempFilePath.ToLower();
                        if (!_namedDestinationLookup.ContainsKey(tempFilePath))
                        {
                            IDocument destDoc = CreatePdfDocument();
                            bool res;
                            destDoc.Open(tempFilePath, out res);
                            if (res == false)
                            {
                                Log.Debug(System.Environment.StackTrace);
                            }
                            var namedLookup = new Hashtable();
                            for (int i = 0; i < destDoc.NamedDestinationCount; i++)
                            {
                                INamedDestination nd = null;
                                try
                                {
                                    nd = destDoc.GetNamedDestination(i);
                                    // Hashtable.Add throws on a repeated name; that is caught like
                                    // any other read error and logged, and the first page stored
                                    // for that name is kept.
                                    namedLookup.Add(nd.Name, nd.Page);
                                }
                                catch (Exception e)
                                {
                                    _logWriter.Write(String.Format(
                                                            "There was an error retrieving a named destination in node {0}.  Please check file for proper PDF structure!",
                                                            sourceCounter.PubNode.Name), e, MessageSeverity.Warning, null);

                                    continue;
                                }
                                finally
                                {
                                    ReleaseNamedDestination(ref nd);
                                }
                            }
                            _namedDestinationLookup.Add(tempFilePath, namedLookup);
                            CloseAndReleasePdfDocument(ref destDoc);
                        }
                        Hashtable tempNamedLookup = _namedDestinationLookup[tempFilePath] as Hashtable;
                        if (tempNamedLookup == null)
                        {
                            return null;
                        }
                        // A name missing from the table gives null, and Convert.ToInt32 of null is
                        // 0, so such a link resolves to the file's first page index.
                        destPage = Convert.ToInt32(tempNamedLookup[pdfAction.Destination]);
                    }
                    else
                    {
                        // Plain destinations hold the page index as text.
                        destPage = Convert.ToInt32(pdfAction.Destination);

                    }
                    // The source node's own version key is searched, trying the source counter
                    // first.
                    destPgCounter = this.GetDestPageCounterByVersionID(sourceCounter,
                                                                       sourceCounter.PubNode.GetDocument().DmsRendition.DmsVersionKey.Value, destPage, true);
                    break;
                case "GoToR":
                    //different source volume                    
                    DmsFile dmsFile =
                        FindRelativeDmsObject(sourceCounter.DmsFile, pdfAction.Location.Replace("/", @"\"));
                    if (dmsFile == null)
                    {
                        return null;
                    }

                    var lookupPath = dmsFile.FullPath.ToLower();

                    if (pdfAction.HasNamedDest)
                    {
                        if (!_namedDestinationLookup.ContainsKey(lookupPath))
                        {
                            // Remote files are opened through the reference-path cache; a file
                            // outside the publication returns null and the link is left
                            // unresolved.
                            IDocument destDoc = RetrievePdfDocumentFromReferencePath(dmsFile, lookupPath);
                            
                            if (destDoc == null)
                            {
                                return null;
                            }
                            var namedLookup = new Hashtable();
                            for (int i = 0; i < destDoc.NamedDestinationCount; i++)
                            {
                                INamedDestination nd = null;
                                try
                                {

                                    nd = destDoc.GetNamedDestination(i);
                                    namedLookup.Add(nd.Name, nd.Page);
                                }
                                catch (Exception e)
                                {
                                    _logWriter.Write(String.Format(
                                        "There was an error retrieving a named destination in file {0}.  Please check the file for proper PDF structure!", lookupPath), e, MessageSeverity.Warning, null);
                                    continue;
                                }
                                finally
                                {
                                    ReleaseNamedDestination(ref nd);
                                }
                            }
                            _namedDestinationLookup.Add(lookupPath, namedLookup);
                            CloseAndReleasePdfDocument(ref destDoc);
                        }
                        Hashtable tempNamedLookup = _namedDestinationLookup[lookupPath] as Hashtable;
                        if (tempNamedLookup == null)
                        {
                            return null;
                        }
                        destPage = Convert.ToInt32(tempNamedLookup[pdfAction.Destination]);
                    }
                    else
                    {
                        destPage = Convert.ToInt32(pdfAction.Destination);
                    }

                    // Remote page links are matched by the lower-cased file path and the page
                    // index.
                    destPgCounter =
                    this.GetDestPageCounterByFile(lookupPath, destPage);
                    break;

                case "Launch":
                    // Launch links always target page index 0 of the destination file.
                    destPage = 0;
                    var destDmsFile =
                        FindRelativeDmsObject(sourceCounter.DmsFile, pdfAction.Location.Replace("/", @"\"));
                    if (destDmsFile == null)
                    {
                        return null;
                    }
                    destPgCounter =
                    this.GetDestPageCounterByFile(destDmsFile.FullPath.ToLower(), destPage);
                    break;
                default:
                    var msg = "Link in Node: \"{0}\" is of type \"{1}\" which is not handled by Publisher. Skipping this navigational element.";
                    msg = String.Format(msg, sourceCounter.PubNode.Name, pdfAction.SubType);
                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                    return null;
            }
            return destPgCounter;
        }

        /// <summary>
        /// Returns the node IDs that belong to a dms reference path.
        /// </summary>
        /// <param name="refPath"></param>
        /// <returns></returns>
        protected ArrayList GetAllSplitsNodeIds(string refPath)
        {
            // Keys are normalised as in CreateFileLookupHashTables; an unknown path returns null.
            return _filePathLookup[refPath.ToLower().Replace("/", @"\")] as ArrayList;
        }

        /// <summary>
        /// Returns the node IDs that belong to a dms version key.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected ArrayList GetAllSplitsNodeIds(long id)
        {
            // An unknown version key returns null.
            return _fileIDLookup[id] as ArrayList;
        }

        /// <summary>
        /// Retrieves a pagecounter based on the destination actions pdfpage number.
        /// </summary>
        /// <param name="refPath">The reference path of the destination file.</param>
        /// <param name="destPage">The page within the temp document that the page counter will be located on.</param>
        /// <returns>The pagecounter that the action destination is on.</returns>
        protected IPageCounter GetDestPageCounterByFile(string refPath, int destPage)
        {
            try
            {
                // Returns the first counter, in node list order, whose page range contains
                // destPage, so the split that holds the page wins. Example: splits covering pages
                // 1 to 10 and 11 to 20 of one file, with destPage 12, match the second.
                var ids = _filePathLookup[refPath.ToLower().Replace("/", @"\")] as ArrayList;

                if (ids == null)
                {
                    //badness, destination is internal but not found (deleted or something of that ilk)
                    return null;
                }

                foreach (object val in ids)
                {

                    var nodeId = System.Convert.ToInt64(val);
                    var pgCounter = _counterMap[nodeId];
                    if (pgCounter == null) continue;

                    if (this.DestinationIsInCounter(destPage, pgCounter))
                    {
                        return pgCounter;
                    }

                }
            }
            catch (Exception e)
            {
                _logWriter.Write(e, MessageSeverity.Error, string.Empty);
                return null;
            }

            return null;
        }
        /// <summary>
        /// Retrieves a pagecounter based on the destination actions pdfpage number.
        /// </summary>
        /// <param name="dmsFile">The destination dms file.</param>
        /// <param name="destPage">The page within the temp document that the page counter will be located on.</param>
        /// <returns>The pagecounter that the action destination is on.</returns>
        protected IPageCounter GetDestPageCounterByFile(DmsFile dmsFile, int destPage)
        {
            // Scans every counter instead of the lookup tables. Document nodes are matched by
            // driver name, volume name and initial ID, each compared case-insensitively, then by
            // page range; the first match in the map's enumeration order is returned.
            IPageCounter pgCounter = null;
            var pageCountersEnumerator = this._counterMap.GetEnumerator();
                
            while(pageCountersEnumerator.MoveNext())
            {
                var counter = pageCountersEnumerator.Value as IPageCounter;
                if (counter.PubNode.NodeType == NodeType.Document)
                {

                    var doc = (counter.PubNode as IDocumentNode).Document;
                    var dmsDocument = doc.DmsDocument;
                    var volume = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(dmsFile.FullPath);
                    if (string.Compare(dmsDocument.Dms, GetServiceHelper().DmsManager.GetDriverName(dmsFile.DmsRepositoryName), true) == 0 &&
                        string.Compare(dmsDocument.Volume, volume.Name, true) == 0 &&
                        string.Compare(dmsDocument.InitialID, dmsFile.NativeObjectID, true) == 0)
                    {
                        if ((destPage >= doc.StartPage - 1 && destPage <= doc.EndPage - 1) 
                            || (doc.StartPage <= 0 && !(doc.EndPage > 0)))
                        {
                            pgCounter = counter;
                            break;
                        }
                    }

                }
                
            }
            return pgCounter;
        }

        /// <summary>
        /// Returns the PageCounter that the DmsVersion matches
        /// </summary>
        /// <param name="sourceCounter"></param>
        /// <param name="key"></param>
        /// <param name="destPage"></param>
        /// <param name="isGoToAction"></param>
        /// <returns></returns>
        protected IPageCounter GetDestPageCounterByVersionID(IPageCounter sourceCounter, long key, int destPage, bool isGoToAction)
        {
            // Tries the source counter first for GoTo-style lookups, then every node sharing the
            // version key, returning the first whose page range contains destPage; errors are
            // logged and return null.
            try
            {
                if (isGoToAction && sourceCounter != null)
                {
                    //most cases a link or bookmark is GoTo, so we do it first, assuming its valid
                    if (DestinationIsInCounter(destPage, sourceCounter))
                    {
                        return sourceCounter;
                    }
                }

                var ids = _fileIDLookup[key] as ArrayList;

                if (ids == null)
                {
                    //badness, destination is internal but not found (deleted or something of that ilk)
                    return null;
                }

                foreach (object val in ids)
                {

                    var nodeId = System.Convert.ToInt64(val);
                    var pgCounter = _counterMap[nodeId];
                    if (pgCounter == null) continue;

                    if (this.DestinationIsInCounter(destPage, pgCounter))
                    {
                        return pgCounter;
                    }

                }
            }
            catch (Exception e)
            {
                _logWriter.Write(e, MessageSeverity.Error, string.Empty);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Helper method to get the source or destination virtual rendition key for an acrobat hyperlink.
        /// </summary>
        /// <param name="hyperLink"></param>
        /// <returns></returns>
        protected long GetDestinationDmsVersionKeyForLMHyperlink(IHyperLink hyperLink)
        {
            // Uses the target rendition unless its key is 0 or less or the action is View, then
            // returns that rendition's version key.
            var curKey = hyperLink.TargetRenditionKey > 0 && hyperLink.ActionType != ActionType.View
                             ? hyperLink.TargetRenditionKey
                             : hyperLink.SourceRendition.ID;
            var version = DmsRenditionService.GetByRenditionKey(curKey);
            return version.DmsVersionKey.Value;
        }


        /// <summary>
        /// Get page counter for virtual link
        /// </summary>
        /// <param name="hyperLink"></param>
        /// <param name="destPage"></param>
        /// <param name="sourceCounter"></param>
        protected IPageCounter GetDestPageCounterForLMLink(IPageCounter sourceCounter, IHyperLink hyperLink, ref int destPage)
        {
            string msg = string.Empty;

            // Fills destPage (reset to -1 first) and returns the destination counter for a stored
            // hyperlink; Web and None links return null.
            destPage = -1;

            if (hyperLink.ActionType == ActionType.Web || hyperLink.ActionType == ActionType.None)
            {
                return null;
            }

            long targetNodeKey = -1;

            // Links related to the source publication resolve directly through node keys: View
            // links stay in the source counter, and others use the target leaf node's counter.
            if (hyperLink.IsRelated(sourceCounter.PubNode.Publication))
            {
                IPageCounter targCounter = null;
                if (hyperLink.ActionType == ActionType.View)
                {
                    targCounter = sourceCounter;
                }
                else
                {
                    targetNodeKey = hyperLink.GetTargetLeafKey(sourceCounter.PubNode);
                    targCounter = _counterMap[targetNodeKey];
                }
                if (targCounter != null)
                {
                    if (hyperLink.Action.IsNamedDestination)
                    {
                        // A named destination is read from the target's temp file when it has one,
                        // otherwise through its PDF rendition's version key.
                        if(!StringHelper.IsNullOrEmpty(targCounter.TempFilePath, true))
                        {
                            destPage =
                            RetrieveNamedDestinationPageNumber(targCounter.TempFilePath, hyperLink.Action.NamedDestination);
                        }
                        else
                        {
                            destPage = RetrieveNamedDestinationPageNumber(targCounter.PubNode.PDFDmsRendition.DmsVersionKey.Value,
                                hyperLink.Action.NamedDestination);
                        }
                    }
                    else
                    {
                        destPage = Convert.ToInt32(hyperLink.Action.TargetPageNumber);
                        if (destPage == -1 && hyperLink.ActionType == ActionType.Launch)
                        {
                            destPage = 0;
                        }
                    }
                }
                return targCounter;
            }
            else
            {
                //attempt to resolve the .pdf only using the volume stuff for incense, decisions, etc that only have the pdf in them.
                targetNodeKey = this.GetDestinationDmsVersionKeyForLMHyperlink(hyperLink);

                // In this branch targetNodeKey holds a version key. A named destination that
                // cannot be resolved leaves -1, and the stored target page is used instead.
                if (hyperLink.Action.IsNamedDestination)
                {
                    destPage =
                        RetrieveNamedDestinationPageNumber(targetNodeKey, hyperLink.Action.NamedDestination);
                }
                if (destPage == -1)
                {
                    destPage = Convert.ToInt32(hyperLink.Action.TargetPageNumber);
                    if (destPage == -1 && hyperLink.ActionType == ActionType.Launch)
                    {
                        destPage = 0;
                    }
                }

                try
                {
                    // View links try the source counter first; others search every node that
                    // shares the version key.
                    return this.GetDestPageCounterByVersionID(sourceCounter, targetNodeKey, destPage, hyperLink.ActionType == ActionType.View);
                }
                catch (Exception e)
                {
                    Log.Debug("Error Retrieving page counter\n\n" + e.Message, e);
                    msg = "There was an error retrieving node for file {0}.  Please check the log for details.";
                    msg = String.Format(msg, hyperLink.TargetRenditionName);
                    _logWriter.Write(e, MessageSeverity.Error, msg);
                    return null;
                }
            }
        }

        /// <summary>
        /// Helper to get the output folder structure for the publication
        /// </summary>
        /// <param name="outputFolder"></param>
        /// <param name="vol"></param>
        /// <returns></returns>
        protected ArrayList GetOutputFolderStructure(DmsFolder outputFolder, IVolume vol)
        {
            string msg;
            var folderNames = new ArrayList();
            // OutputLocationVariable is split on backslashes and each segment is evaluated
            // separately, so a setting with three segments yields up to three folder names in
            // order. Segments that are empty after evaluation and cleaning are dropped with a
            // warning.
            var outputPath = _targetPub.PubOptions.OutputLocationVariable;
            var retFolders = outputPath.Split('\\');

            //For each folder we need to create/retrieve

            foreach (string curRetPath in retFolders)
            {
                var curFolderName =
                    PubVariableEvaluator.EvaluatePublicationOutputVariables(_job,
                                                            curRetPath,
                                                            this._targetPub,
                                                            vol);
                curFolderName = ReplaceInvalidDmsChars(curFolderName.Trim(), outputFolder);

                if (StringHelper.IsNullOrEmpty(curFolderName, true))
                {
                    //Empty folder name, skip it.
                    msg = "There was a problem creating one of the folders with variable";
                    msg += "text \"{0}\".  After retrieving attribute information and replacing ";
                    msg += "any invalid dms chars, the folder had an empty name.  Skipping ";
                    msg += "this folder.";
                    msg = String.Format(msg, curRetPath);
                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                }
                else
                    folderNames.Add(curFolderName);
            }

            return folderNames;
        }

        /// <summary>
        /// Clears the mapped attributes of the DMS file.
        /// </summary>
        /// <param name="curFile">file to clear the attribute mappings for</param>
        /// <param name="pubNode"></param>
        /// <param name="vol"></param>
        public virtual void ReSetAttributeMapping(DmsFile curFile, IPubNode pubNode, IVolume vol)
        {
            // Blanks every DMS attribute that an applicable publisher mapping targets on this
            // file, then saves all attributes in one call.
            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "SetAttributeMapping"))
                {
                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        var attrMaps = GetAttributeMappingService().GetAttributeMappingList(TrsProducts.Publisher) as AttributeMappingCollection;

                        if (attrMaps != null)
                        {
                            IList<DmsAttribute> attrInfo = dmsRepositoryCore.FileGetAttributes(curFile);
                            List<DmsAttributeInfo> curAttr = attrInfo.Cast<DmsAttributeInfo>().ToList();

                            string nativeType = curFile.NativeType;
                            DmsVolume curVol = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(curFile.FullPath);
                            string volName = curVol.Name;
                            string driverName = GetServiceHelper().DmsManager.GetDriverName(curVol.DmsRepositoryName);

                            foreach (IAttributeMapping curMapping in attrMaps)
                            {
                                // A mapping applies when DmsAttrType is 0, ProductKey is 2,
                                // MapType is not 1, its Dms equals the file's driver name, and its
                                // Volume is the file's volume or [All]; text comparisons use
                                // StringHelper.Equals with all three flags set.
                                if (!(curMapping.DataModel.DmsAttrType == 0
                                    && curMapping.DataModel.ProductKey == 2
                                    && curMapping.DataModel.MapType != 1 
                                    && StringHelper.Equals(curMapping.DataModel.Dms, driverName, true, true, true)
                                    && (StringHelper.Equals(curMapping.DataModel.Volume, volName, true, true, true)
                                        || StringHelper.Equals(curMapping.DataModel.Volume, @"[All]", true, true, true))))
                                    continue;
                                // A mapping with a document type must match the file's native
                                // type, or have Inherit set and the native type be a subtype of
                                // it.
                                if (!StringHelper.IsNullOrEmpty(curMapping.DataModel.DocType, true))
                                {
                                    if (!StringHelper.Equals(curMapping.DataModel.DocType, nativeType, true, true, true))
                                    {
                                        if (!System.Convert.ToBoolean(curMapping.DataModel.Inherit))
                                            continue;
                                        if (!dmsRepositoryCore.VolumeIsSubType(curVol, nativeType, curMapping.DataModel.DocType))
                                            continue;
                                    }
                                }
                                try
                                {
                                    var mapKey = curMapping.DataModel.DmsAttr;
                                    // The attribute is searched by exact name, then all lower
                                    // case, then all upper case; an attribute not present is
                                    // appended with an empty value so the save clears it.
                                    var valueRemove = curAttr.FirstOrDefault(a => a.AttributeType.Name == mapKey) as DmsAttributeInfo;
                                    var valUpper = curAttr.FirstOrDefault(a => a.AttributeType.Name == mapKey.ToUpper()) as DmsAttributeInfo;
                                    var valLower = curAttr.FirstOrDefault(a => a.AttributeType.Name == mapKey.ToLower()) as DmsAttributeInfo;
                                    if (valueRemove != null)
                                    {
                                        if (valueRemove.Values.Count == 0)
                                        {
                                            valueRemove.Values = new List<object>();
                                            valueRemove.Values.Add("");
                                        }
                                        else
                                        {
                                            valueRemove.Values[0] = "";
                                        }
                                    }
                                    else if (valLower != null)
                                    {
                                        valLower.Values[0] = "";
                                    }
                                    else if (valUpper != null)
                                    {
                                        valUpper.Values[0] = "";
                                    }
                                    else
                                    {
                                        var tempValues = new List<object>();
                                        tempValues.Add("");
                                        var tempAttr = new List<DmsAttributeInfo>();
                                        tempAttr = curAttr.ToList();
                                        tempAttr.Add(new DmsAttributeInfo { Name = mapKey, AttributeType = new AttributeType { Name = mapKey }, Values = tempValues });
                                        curAttr = tempAttr;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure on one mapping is logged and written to the task
                                    // log, and the remaining mappings still run.
                                    var msg =
                                        string.Format(
                                            "Warning: Attribute could not be mapped. Make sure the DMS supports '{0}'.",
                                            curMapping.DataModel.DmsAttr);
                                    Log.Error(msg, e);
                                    _tLog.WriteTaskLog(ErrorType.Imi, msg, string.Empty);
                                }
                            }
                            // All changes are saved together after the loop.
                            dmsRepositoryCore.ObjectSaveAttrChanges(curFile, curAttr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("SetAttributeMapping threw exception: ", e);
                }
                throw;
            }
        }

        /// <summary>
        /// Sets the attribute mappings for the DMS file.
        /// </summary>
        /// <param name="curFile">file to set the attribute mappings for</param>
        /// <param name="pubNode"></param>
        /// <param name="vol"></param>
        public virtual void SetAttributeMapping(DmsFile curFile, IPubNode pubNode, IVolume vol)
        {
            // Writes each applicable publisher mapping's resolved value into the file's DMS
            // attributes, then saves them in one call. Mappings pass the same filter as
            // ReSetAttributeMapping.
            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "SetAttributeMapping"))
                {
                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        var attrMaps = GetAttributeMappingService().GetAttributeMappingList(TrsProducts.Publisher) as AttributeMappingCollection;

                        if (attrMaps != null)
                        {
                            // curFile.Attributes is replaced with an empty list before the
                            // repository reads the attributes.
                            curFile.Attributes = new List<DmsAttributeInfo>();
                            IList<DmsAttribute> attrInfo = dmsRepositoryCore.FileGetAttributes(curFile);
                            List<DmsAttributeInfo> curAttr = attrInfo.Cast<DmsAttributeInfo>().ToList();

                            string nativeType = curFile.NativeType;
                            DmsVolume curVol = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(curFile.FullPath);
                            string volName = curVol.Name;
                            string driverName = GetServiceHelper().DmsManager.GetDriverName(curVol.DmsRepositoryName);

                            foreach (IAttributeMapping curMapping in attrMaps)
                            {
                                if (!(curMapping.DataModel.DmsAttrType == 0
                                    && curMapping.DataModel.ProductKey == 2
                                    && curMapping.DataModel.MapType != 1
                                    && StringHelper.Equals(curMapping.DataModel.Dms, driverName, true, true, true)
                                    && (StringHelper.Equals(curMapping.DataModel.Volume, volName, true, true, true)
                                        || StringHelper.Equals(curMapping.DataModel.Volume, @"[All]", true, true, true))))
                                    continue;
                                if (!StringHelper.IsNullOrEmpty(curMapping.DataModel.DocType, true))
                                {
                                    if (!StringHelper.Equals(curMapping.DataModel.DocType, nativeType, true, true, true))
                                    {
                                        if (!System.Convert.ToBoolean(curMapping.DataModel.Inherit))
                                            continue;
                                        if (!dmsRepositoryCore.VolumeIsSubType(curVol, nativeType, curMapping.DataModel.DocType))
                                            continue;
                                    }
                                }
                                try
                                {
                                    // The value comes from ResolveVELVOVOAttribute; an empty value
                                    // leaves the DMS attribute unchanged instead of clearing it.
                                    string value = ResolveVELVOVOAttribute(curMapping.DataModel.VelvovoAttr, pubNode, vol);
                                    if (!StringHelper.IsNullOrEmpty(value, true))
                                    {
                                        var mapKey = curMapping.DataModel.DmsAttr;
                                        // Same lookup order as the reset: exact name, then lower
                                        // case, then upper case, and a new attribute is appended
                                        // if none exists.
                                        var valueSet = curAttr.FirstOrDefault(a => a.AttributeType.Name == mapKey) as DmsAttributeInfo;
                                        var valUpper = curAttr.FirstOrDefault(a => a.AttributeType.Name == mapKey.ToUpper()) as DmsAttributeInfo;
                                        var valLower = curAttr.FirstOrDefault(a => a.AttributeType.Name == mapKey.ToLower()) as DmsAttributeInfo;
                                        if (valueSet != null)
                                        {
                                            if (valueSet.Values.Count == 0)
                                            {
                                                valueSet.Values = new List<object>();
                                                valueSet.Values.Add(value);
                                            }
                                            else
                                            {
                                                valueSet.Values[0] = value;
                                            }
                                        }
                                        else if (valLower != null)
                                        {
                                            valLower.Values[0] = value;
                                        }
                                        else if (valUpper != null)
                                        {
                                            valUpper.Values[0] = value;
                                        }
                                        else
                                        {
                                            var tempValues = new List<object>();
                                            tempValues.Add(value);
                                            var tempAttr = new List<DmsAttributeInfo>();
                                            tempAttr = curAttr.ToList();
                                            tempAttr.Add(new DmsAttributeInfo { Name = mapKey, AttributeType = new AttributeType { Name = mapKey }, Values = tempValues });
                                            curAttr = tempAttr;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    var msg =
                                        string.Format(
                                            "Warning: Attribute could not be mapped. Make sure the DMS supports '{0}'.",
                                            curMapping.DataModel.DmsAttr);
                                    Log.Error(msg, e);
                                    _tLog.WriteTaskLog(ErrorType.Imi, msg, string.Empty);
                                }
                            }
                            // The save covers every attribute in curAttr, including the ones no
                            // mapping touched.
                            dmsRepositoryCore.ObjectSaveAttrChanges(curFile, curAttr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("SetAttributeMapping threw exception: ", e);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns a string that was a VELVOVO Attribute returns it's corresponding pdfcom/publication
        /// variable's evaluated value.
        /// </summary>
        /// <param name="velvovoAttr"></param>
        /// <param name="pubNode"></param>
        /// <param name="vol"></param>
        /// <returns></returns>
        public string ResolveVELVOVOAttribute(string velvovoAttr, IPubNode pubNode, IVolume vol)
        {
            string retVal = string.Empty;

            // The attribute name is compared in lower case, so "Node-Title" matches node-title.
            // Unknown names, a null node or volume, and empty source values all return an empty
            // string, which SetAttributeMapping treats as nothing to set.
            switch (velvovoAttr.ToLower())
            {
                case "publication-title":
                    if (_targetPub != null && _targetPub.Name.Length > 0)
                    {
                        retVal = _targetPub.Name;
                    }
                    break;
                case "volume-title":
                    if (vol != null && vol.Name.Length > 0)
                    {
                        retVal = vol.Name;
                    }
                    break;
                case "volume-pagecount":
                    if (vol != null)
                    {
                        retVal = vol.PageCount.ToString();
                    }
                    break;
                case "node-title":
                    if (pubNode != null && pubNode.Name.Length > 0)
                    {
                        retVal = pubNode.Name;
                    }
                    break;
                case "node-short-title":
                    if (pubNode != null && pubNode.ShortTitle.Length > 0)
                    {
                        retVal = pubNode.ShortTitle;
                    }
                    break;
                case "node-number":
                    if (pubNode != null && pubNode.NodeNumber.Length > 0)
                    {
                        retVal = pubNode.NodeNumber;
                    }
                    break;
                case "node-output-mapping":
                    // Output mapping is given only for document nodes.
                    if (pubNode != null && pubNode.NodeType == NodeType.Document)
                    {
                        retVal = (pubNode as IDocumentNode).OutputMapping;
                    }
                    break;
                case "node-pagecount":
                    if (pubNode != null)
                    {
                        retVal = pubNode.PageCount.ToString();
                    }
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Cleans up publisher.
        /// </summary>
        public virtual void Dispose()
        {
            // Deletes the two temporary paths and each page counter's temporary file. Every
            // deletion is attempted separately, and failures are only logged at debug level.
            if (_tmpPsPath != null && _tmpPsPath != string.Empty)
            {
                try
                {
                    File.Delete(_tmpPsPath);
                }
                catch (Exception e)
                {
                    Log.Debug(string.Format("Publisher: Failed to delete temporary file \"{0}\" Exception={1}",
                                     _tmpPsPath, e.GetType().ToString()));
                }
            }
            if (_tmpPdfPath != null && _tmpPdfPath != string.Empty)
            {
                try
                {
                    File.Delete(_tmpPdfPath);
                }
                catch (Exception e)
                {
                    Log.Debug(string.Format("Publisher: Failed to delete temporary file \"{0}\" Exception={1}",
                                     _tmpPdfPath, e.GetType().ToString()));
                }
            }
            if (_counterMap != null)
            {
                // Each counter's file is deleted in its own try, so one failure does not stop the
                // others.
                var delPath = this._counterMap.GetEnumerator();
                while (delPath.MoveNext())
                {
                    try
                    {
                        IPageCounter counter = delPath.Value as IPageCounter;
                        if (counter.TempFilePath != null && counter.TempFilePath != string.Empty)
                        {
                            File.Delete(counter.TempFilePath);
                        }
                    }
                    catch(Exception e)
                    {
                        Log.Debug(string.Format("Publisher: Failed to delete a temporary file. Exception={0}", 
                                 e.GetType().ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the acrobat output options from config file.
        /// </summary>
        /// <param name="majorVersion"></param>
        /// <param name="minorVersion"></param>
        /// <param name="linearize"></param>
        protected void GetOutputOptions(out int majorVersion, out int minorVersion, out bool linearize)
        {
            // Defaults are 1 and 4 without linearization. PdfOutputVersion is split at the first
            // dot, so "1.7" gives 1 and 7; text without a dot or with non-numbers falls back to 1
            // and 4.
            majorVersion = 1;
            minorVersion = 4;
            linearize = false;

            try
            {
                var ver = _pubOptions.PdfOutputVersion;
                int index = ver.IndexOf(".");
                majorVersion = System.Convert.ToInt32(ver.Substring(0, index));
                minorVersion = System.Convert.ToInt32(ver.Substring(index + 1));
            }
            catch(Exception e)
            {
                Log.Debug("GetOutputOptions::majorVersion", e);
                majorVersion = 1;
                minorVersion = 4;
            }

            try
            {
                // Web optimization is read separately, so a failure there does not reset the
                // version.
                linearize = _pubOptions.PdfWebOptimization;
            }
            catch(Exception e)
            {
                Log.Debug("GetOutputOptions::linearize", e);
                linearize = false;
            }
        }

        /// <summary>
        /// Checks that we are in outputting to Midas and midas plugin is installed
        /// </summary>
        /// <param name="outputFile"></param>
        public bool IsMidasIntegration(DmsFile outputFile)
        {
            //First check is null
            if (outputFile == null) return false;

            //Check if we're using midas
            bool isMidasDms = ServiceHelper.DmsManager.IsMidas(outputFile.DmsRepositoryName);
            // Returns false early for a null file or a repository that DmsManager.IsMidas rejects,
            // before any repository is opened.
            if (!isMidasDms)
            {
                return false;
            }

            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "IsMidasIntegration"))
                {

                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        var destVolume =
                            GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(outputFile.FullPath);
                        // The output file is looked up again by its InitialID in its volume; a
                        // missing file returns false.
                        var firstDocFile =
                            dmsRepositoryCore.VolumeGetDmsObjectFromID(destVolume, outputFile.InitialID) as DmsFile;
                        if (firstDocFile == null)
                        {
                            //shouldnt happen, but gracefully handle this by returning false.
                            return false;
                        }

                        //Check if editing a pdf itself.
                        bool isPdfEditing = firstDocFile.ContentTypes.Count == 1 ? dmsRepositoryCore.VolumeContentType2DosExt(destVolume, firstDocFile.ContentType).ToLower() == "pdf": false;
                        // A file whose only content type maps to the pdf extension is a PDF being
                        // edited and never uses the integration.
                        if (isPdfEditing)
                        {
                            return false;
                        }

                        //Check if UseFirstDoc Config is true
                        VELTATIA.TRS.Common.Configuration.Interface.IConfig pubConfig =
                            GetConfigService().GetConfig("Preferences", "FirstDocIntegration");

                        // The Preferences/FirstDocIntegration setting turns the integration on; a
                        // missing setting, an ID of 0, or text that is not a boolean all give
                        // false.
                        if (pubConfig != null && pubConfig.ID != 0)
                        {
                            try
                            {
                                return Convert.ToBoolean(pubConfig.StringValue);
                            }
                            catch (Exception e)
                            {
                                Log.Debug("IsMidasIntegration::pubConfig", e);
                                return false;
                            }
                        }

                        return false;
                    }
                }
            }
            catch(Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("IsMidasIntegration threw exception: ", e);
                }
                throw;
            }
        }

        /// <summary>
        /// Retrieves the SlipSheetPaperWeight setting from the config file.
        /// </summary>
        /// <returns>User desired SlipSheetPaperWeight, or zero if node wasnt found or was invalid.</returns>
        protected int RetrieveSlipSheetPaperWeightConfig()
        {
            // Reads SlipSheetPaperWeight from the xrxConfiguration section as an integer; a
            // missing section, a missing key, a section that is not a NameValueCollection, or an
            // unparseable value gives 0.
            try
            {
                if (ConfigurationManager.GetSection("xrxConfiguration") != null)
                {
                    var configNode = (NameValueCollection)ConfigurationManager.GetSection("xrxConfiguration");
                    if (configNode["SlipSheetPaperWeight"] != null)
                    {
                        return System.Convert.ToInt32(configNode["SlipSheetPaperWeight"]);
                    }
                    return 0;
                }
                return 0;
            }
            catch(Exception e)
            {
                Log.Debug("RetrieveSlipSheetPaperWeightConfig", e);
                return 0;
            }
        }

        /// <summary>
        /// Retrieves the TabPaperWeight setting from the config file.
        /// </summary>
        /// <returns>User desired TabPaperWeight, or zero if node wasnt found or was invalid.</returns>
        protected int RetrieveTabPaperWeightConfig()
        {
            // Same reading rules as the slip sheet weight, for the TabPaperWeight key.
            try
            {
                if (ConfigurationManager.GetSection("xrxConfiguration") != null)
                {
                    var configNode = (NameValueCollection)ConfigurationManager.GetSection("xrxConfiguration");
                    if (configNode["TabPaperWeight"] != null)
                    {
                        return System.Convert.ToInt32(configNode["TabPaperWeight"]);
                    }
                    return 0;
                }
                return 0;
            }
            catch(Exception e)
            {
                Log.Debug("RetrieveTabPaperWeightConfig", e);
                return 0;
            }
        }

        /// <summary>
        /// Retrieves the CoverPaperWeight setting from the config file.
        /// </summary>
        /// <returns>User desired CoverPaperWeight, or zero if node wasnt found or was invalid.</returns>
        protected int RetrieveCoverPaperWeightConfig()
        {
            // Same reading rules again, for the CoverPaperWeight key.
            try
            {
                if (ConfigurationManager.GetSection("xrxConfiguration") != null)
                {
                    var configNode = (NameValueCollection)ConfigurationManager.GetSection("xrxConfiguration");
                    if (configNode["CoverPaperWeight"] != null)
                    {
                        return System.Convert.ToInt32(configNode["CoverPaperWeight"]);
                    }
                    return 0;
                }
                return 0;
            }
            catch(Exception e)
            {
                Log.Debug("RetrieveCoverPaperWeightConfig", e);
                return 0;
            }
        }
         
        /// <summary>
        /// Returns the character to use to replace invalid path chars from the config file.
        /// </summary>
        /// <returns></returns>
        protected char RetrieveInvalidCharacterReplacementCharConfig()
        {
            // The InvalidPathReplacmentCharacter app setting must be exactly one character:
            // Convert.ToChar throws for longer or empty text, and the catch returns '-'. A
            // character the DMS manager lists as invalid is refused, and '-' is returned instead.
            string msg;
            try
            {
                using (LogTimer timer = LogTimerFactory.DMSTimer(Log, "RetrieveInvalidCharacterReplacementCharConfig"))
                {
                    using (IDmsMetaRepository dmsRepositoryCore = GetServiceHelper().GetDmsMetaRepository())
                    {
                        if (ConfigurationManager.AppSettings["InvalidPathReplacmentCharacter"] != null)
                        {
                            var c = System.Convert.ToChar(ConfigurationManager.AppSettings["InvalidPathReplacmentCharacter"]);
                            var invalidChars = new ArrayList();
                            string provider = null;
                            IList<char> chars = ServiceHelper.DmsManager.GetInvalidNameChars(out provider);
                            if (chars != null) invalidChars = new ArrayList(chars.ToArray());
                            if (invalidChars.Contains(c))
                            {
                                msg = "You have chosen an invalid character to replace invalid " + provider + " characters.  Defaulting to '-'";
                                _logWriter.Write(msg, MessageSeverity.Info, string.Empty);
                                return '-';
                            }
                            return c;
                        }
                        msg = "No replacement character found for invalid path characters.  Defaulting to '-'";
                        _logWriter.Write(msg, MessageSeverity.Info, msg);
                        return '-';
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("There was an error retrieving character replacement char.\n\nError Message:" + e.Message, e);
                msg = "There was an error retrieving the character to replace any invalid path characters.  Defaulting to '-'";
                _logWriter.Write(e, MessageSeverity.Info, msg);
                return '-';
            }

        }
        /// <summary>
        /// Returns the iterationsBeforeMemoryRelease setting from the config file.
        /// Returns 4000 if there is no info, or other errors occur while retrieving
        /// the value.
        /// </summary>
        /// <returns></returns>
        protected int RetrieveMemoryReleaseConfig(IVolume targetVolume)
        {
            // A missing, zero or unparseable IterationsBeforeMemoryRelease gives 4000; any other
            // value, including a negative one, is returned as is.
            int release = 0;
            try
            {
                if (ConfigurationManager.AppSettings["IterationsBeforeMemoryRelease"] != null)
                {
                    release = System.Convert.ToInt32(ConfigurationManager.AppSettings["IterationsBeforeMemoryRelease"]);
                }
                else
                {
                    release = 0;
                }
            }
            catch(Exception e)
            {
                Log.Debug("RetrieveMemoryReleaseConfig", e);
                release = 0;
            }
            //default to 4000 files
            if (release == 0)
            {
                release = 4000;
            }
            return release;
        }

        #region Data members

        protected Hashtable _pageRotation;

        /// <summary>Node IDs by lower-case dms reference path.</summary>
        protected Hashtable _filePathLookup;

        /// <summary>Node IDs by dms version key.</summary>
        protected Hashtable _fileIDLookup;

        protected Hashtable _masterPages;

        /// <summary>Local temporary file paths by lower-case dms reference path.</summary>
        protected Hashtable _retrievedFiles;

        /// <summary>Named destination page lookups by lower-case file path.</summary>
        protected Hashtable _namedDestinationLookup;

        /// <summary>
        /// Passed to the repository by SetContentType when it works out a counter's file extension.
        /// </summary>
        protected Hashtable _fileExtLookup;

        /// <summary>
        /// Task log written by the attribute-mapping methods when a single mapping fails.
        /// </summary>
        protected ITaskLog _tLog;

        protected const string CacheFolderName = "VELVOVOPublishAgent";

        /// <summary>Currently selected target pub (or new publication, as it is a child class of publication).</summary>
        protected IPublication _targetPub = null;

        /// <summary>Job that is currently being processed.</summary>
        protected Job.Interface.IJob _job = null;

        /// <summary>Options currently being used for the publish, shortcut to _targetPub.PubOptions</summary>
        protected IPubOptions _pubOptions = null;

        /// <summary>
        /// A detailed list of important nodes processed in this publication run. This allows easy access
        /// to query for some things that aren't readily avaialble in the PageCounterMap.
        /// </summary>
        protected ArrayList _nodeList = null;

        /// <summary>
        /// A map of unique page counters mapped to nodekey. This is the most valuable
        /// datastructure for resolving links on the temporary filesystem, and should only
        /// contain what is in the publication to start with.
        /// </summary>
        protected PageCounterMap _counterMap = null;

        /// <summary>The character to use to replace invalid path chars.</summary>
        protected char _invalidPathReplacementChar = '-';

        /// <summary>Temporary path used for publishing.</summary>
        protected string _tmpPsPath = null;

        /// <summary>Temporary path used for publishing, same as TmpPsPath currently across everything.</summary>
        protected string _tmpPdfPath = null;

        /// <summary>Temporary path used for publishing.</summary>
        protected string _tmpVolPath = null;

        /// <summary>doc type used for publishing.</summary>
        protected string _documentType = null;

        /// <summary>Version to be used (e.g. #1.1, #2.0)</summary>
        protected NextVersion _version = NextVersion.Minor;

        /// <summary>For debug.</summary>
        protected ILogWriter _logWriter = null;

        /// <summary>Output paper width with page offset removed, in dpi.</summary>
        protected int _paperWidth = 0;
        /// <summary>Output paper height with page offset removed, in dpi.</summary>
        protected int _paperHeight = 0;

        /// <summary>Output paper width with page offset removed, in mm.</summary>
        protected int _paperWidthinMM = 0;
        /// <summary>Output paper height with page offset removed, in mm.</summary>
        protected int _paperHeightinMM = 0;


        /// <summary>Value to be used for the acrobatdistiller printer unit.</summary>
        protected string _printerUnit = null;

        /// <summary>If the attribute mapping option is true, will stamp the DMS.</summary>
        protected bool _attributeMapping = false;

        /// <summary>log4net logger for this class.</summary>
        private log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Publisher));

        /// <summary>XYZ for previous fit setting (explained on page 183 of pdf).</summary>
        protected string _linkFitType = "XYZ";

        /// <summary>10000 for previous fit setting (explained on page 183 of pdf).</summary>
        protected int _linkZoom = 10000;

        /// <summary>Target folder in the dms for the output of this publication.</summary>
        protected DmsFolder _outputFolder = null;

        /// <summary>True if we should not use font cache is system option is not enabled or this isn't country edition is set</summary>
        protected bool _doNotUseFontCache = false;

        /// <summary>
        /// Running position used by GetAllTableBookmarkPageCounters to pair bookmarks with
        /// node.TableBookmarks; only that method advances it.
        /// </summary>
        protected int _tableIndex = 0;

        #endregion
    }
}
