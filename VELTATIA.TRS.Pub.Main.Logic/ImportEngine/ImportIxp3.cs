/*
 * Imports a publication file in the IXP3 format into the engine's standard document. Initialize
 * downloads the file to a GUID-named file in the session folder, using the first content type its
 * volume maps to "ixp3", and loads it as XML. It then obtains a format handler from the logic
 * object, attaches it to the engine's worker process when one exists, imports the nodes and then
 * the publication settings. Apart from thread aborts, exceptions are caught and their message kept
 * in ErrorString, which callers read to learn the outcome.
 */
using System;
using System.IO;
using System.Xml;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using Directory = VELTATIA.TRS.Common.Win.IO.Directory;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic.ImportEngine
{
    public class ImportIxp3
    {
        #region Log4net Declaration

        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private Variables

        private IImportIxp3Logic _importIxp3Logic;

        private ImportEngine _importEngine;
        public XmlDocument _xmlDoc;
        private string _errorString = string.Empty;
        private IIxp3Common _ixp3Common;

        #endregion

        #region Dependency Injection Functions

        [Dependency]
        public Func<IImportIxp3Logic> GetImportIxp3Logic { get; set; }

        #endregion

        #region Private Variables

        public IImportIxp3Logic ImportIxp3Logic
        {
            get
            {
                // Resolved on first use and cached; stays null if no factory was injected.
                if (_importIxp3Logic == null && GetImportIxp3Logic != null)
                {
                    _importIxp3Logic = GetImportIxp3Logic();
                }
                return _importIxp3Logic;
            }
        }
        private IStandardDoc StandardDoc
        {
            get { return _importEngine.StandardDoc; }
        }

        /// <summary>
        /// Holds the latest error text, set from ImportPublication's out parameter or from a caught
        /// exception's message.
        /// </summary>
        public string ErrorString
        {
            get { return _errorString; }
            set { _errorString = value; }
        }

        public IIxp3Common Ixp3Common
        {
            get { return _ixp3Common; }
            set { _ixp3Common = value; }
        }

        #endregion

        #region Constructors

        [InjectionConstructor]
        public ImportIxp3()
        {

        }

        #endregion
        #region Public Function
        /// <summary>
        /// Loads the ixp3 file and creates Standard Doc
        /// </summary>
        /// <param name="importEngine"></param>
        /// <param name="dmsFile"></param>
        public void Initialize(ImportEngine importEngine, DmsFile dmsFile)
        {
            try
            {
                // Stored first because StandardDoc and the cancellation checks read it.
                _importEngine = importEngine;
                string strFileName = Path.Combine(ImportIxp3Logic.ServiceHelper.LoginService.SessionFolder, Guid.NewGuid().ToString());
                if (!Directory.Exists(ImportIxp3Logic.ServiceHelper.LoginService.SessionFolder))
                    Directory.CreateDirectory(ImportIxp3Logic.ServiceHelper.LoginService.SessionFolder);

                // File should always be in the volume that is used to store XML (e.g. the publication file is located here)
                var dmsVolume = ImportIxp3Logic.ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(dmsFile.FullPath);

                using (LogTimerFactory.DMSTimer(Log, "ImportIxp3"))
                {
                    using (var dmsMetaRep = ImportIxp3Logic.ServiceHelper.GetDmsMetaRepository())
                    {
                        // The first content type registered for "ixp3" on the file's volume is
                        // used for the download.
                        dmsMetaRep.FileGetFileWithContentType(dmsFile, dmsMetaRep.VolumeDosExt2ContentType(dmsVolume, "ixp3")[0], strFileName, null);
                    }
                }

                _xmlDoc = new XmlDocument();
                _xmlDoc.Load(strFileName);
                // Cancellation is checked after loading and before any entry is created.
                _importEngine.ImportEngineLogic.HandleProcessCancellation();

                //Determine which IXP mode we are in and create objects to handle it
                this.Ixp3Common = ImportIxp3Logic.CreateIxp3Common(this.StandardDoc, _xmlDoc, _importEngine.Publication);
                // The handler is attached before it imports anything, and only when the engine has
                // a worker process.
                if (this._importEngine.ImportEngineLogic.AttachedWorkerProcess != null)
                    this._importEngine.ImportEngineLogic.AttachedWorkerProcess.AttachToHelperObjects(new IWorkerProcessHelper[] { this.Ixp3Common }, false);
                // Nodes are imported before the publication settings, the reverse of ImportIxp's
                // order.
                this.Ixp3Common.ImportNodesFromXml();



                // A false result leaves its message in ErrorString through the out parameter, and
                // Initialize ends without further action.
                if (!ImportIxp3Logic.ImportPublication(_xmlDoc, this.StandardDoc, out this._errorString))
                {

                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                // Thread aborts are logged without changing ErrorString.
                if (Log.IsErrorEnabled)
                    Log.Error("ImportIxp3 threw exception: ", ex);
            }
            catch (Exception ex)
            {
                // The message is kept for the caller and the exception is not rethrown.
                _errorString = ex.Message;
                if (Log.IsErrorEnabled)
                    Log.Error("ImportIxp3 threw exception: ", ex);
            }
        }
        #endregion
    }
}
