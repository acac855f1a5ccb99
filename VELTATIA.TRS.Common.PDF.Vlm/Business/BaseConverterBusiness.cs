/*
 * Base class for converters that work on one source document and resolve link targets into DmsInfo
 * records. The source document, user and counters are protected fields for derived classes, and
 * the source object item and LMDmsDocument are derived from _dmsInfo on first access and then
 * cached. Both GetDestinationDmsInfo overloads resolve a destination path through a lazily created
 * VManager. Each checks that manager's destination cache first and stores every new lookup result
 * there, including the empty DmsInfo recorded on failure. GetDestZoomRect supplies a
 * whole-document zoom rectangle when an action has none.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using System;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    public class BaseConverterBusiness : IDisposable
    {
        #region members

        protected int _total = 0;
        protected int _inserted = 0;
        protected string _appType;
        /// <summary>
        /// Must be set before SourceObjectItem or SourceLMDmsDocument is read; while it is null,
        /// both return null and cache nothing.
        /// </summary>
        protected DmsInfo _dmsInfo;
        protected string _user;

        /// <summary>
        /// Created on first use of the VManager property and kept for the object's lifetime, also
        /// across Dispose.
        /// </summary>
        private VManager _vManager;
        private string _sourceObjectItem = null;
        private LMDmsDocument _sourceLMDmsDocument = null;

        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion



        #region properties

        public IEventLog EventLogger { get; set; }

        /// <summary>
        /// Inject vmanager
        /// </summary>
        [Dependency]
        public Func<VManager> CreateVManager { get; set; }

        /// <summary>
        /// Inject dms helper
        /// </summary>
        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        /// <summary>
        /// VManager object
        /// </summary>
        protected VManager VManager
        { get { if (_vManager == null) { _vManager = CreateVManager(); } return _vManager; } }


        protected string SourceObjectItem
        {
            get
            {
                // A null result, from an unset _dmsInfo or from GetObjectItemFromLabel, is not
                // cached, so the lookup runs again on the next read; a non-null value is kept even
                // if _dmsInfo changes later.
                if (_sourceObjectItem == null)
                {
                    if (_dmsInfo != null)
                    {
                        // The content type is lowercased before the lookup, and a null content
                        // type is passed as null.
                        _sourceObjectItem = VManager.GetObjectItemFromLabel(_dmsInfo.Dms, _dmsInfo.Volume,
                        _dmsInfo.InitialId, _dmsInfo.Version, _dmsInfo.ContentType?.ToLower());
                    }
                }

                return _sourceObjectItem;
            }
        }

        protected LMDmsDocument SourceLMDmsDocument
        {
            get
            {
                if (_sourceLMDmsDocument == null)
                {
                    if (_dmsInfo != null)
                    {
                        _sourceLMDmsDocument = LMDmsDocument.FromDmsInfo(_dmsInfo);
                    }
                }

                return _sourceLMDmsDocument;
            }
        }
        #endregion

        #region protected methods

        protected FixedRect GetDestZoomRect(ActionInfo actionInfo)
        {
            // A new rectangle is built on each call, so a caller may change it freely; the values
            // match the non-fit-width rectangle set in AutoReturnBookmark.
            if (actionInfo == null || actionInfo.ZoomRect == null)
            {
                //Navigate whole document, not depending on the setting
                FixedRect zoomRect = new FixedRect();
                zoomRect.Top = 1000000000;
                zoomRect.Left = 0;
                zoomRect.Bottom = 0;
                zoomRect.Right = 1000000000;
                return zoomRect;
            }
            else return actionInfo.ZoomRect;
        }

        /// <summary>
        /// Get destination dms by action info
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <param name="actionInfo"></param>
        /// <returns></returns>
        protected DmsInfo GetDestinationDmsInfo(DmsInfo dmsInfo, ActionInfo actionInfo)
        {
            // Only OpenFile and OpenDocument actions carry a destination file; any other action
            // returns null.
            if (actionInfo.Action == (int)ActionInfo.ActionValues.OpenFile || actionInfo.Action == (int)ActionInfo.ActionValues.OpenDocument)// OpenFile or OpenDocument
            {
                //Get destination location
                DmsInfo destDMSInfo = new DmsInfo();
                destDMSInfo.LeafNodeKey = 0;
                bool useAbsolutePath = actionInfo.UseAbsolutePath;
                string szdestfilename = actionInfo.FullDestFile;
                useAbsolutePath = true;
                // FilePath and ReferencePath are preset to the target path before the by-ref
                // lookup, so GetDestDMSInfo starts from a record that already names the file.
                destDMSInfo.ReferencePath = destDMSInfo.FilePath = szdestfilename;

                DmsInfo destDmsInfoTmp = VManager.GetDestDMSInfoFromCache(useAbsolutePath, szdestfilename);
                // A cached record is returned as it is, and GetDestDMSInfo is not called.
                if (destDmsInfoTmp != null)
                {
                    destDMSInfo = destDmsInfoTmp;
                }
                else
                {
                    // On any result other than OK, the partly filled record is replaced by an
                    // empty DmsInfo, which is then cached just like a successful result.
                    if (FileFoundResultCode.OK != VManager.GetDestDMSInfo(ref destDMSInfo, dmsInfo, useAbsolutePath, szdestfilename, SourceObjectItem))
                    {
                        if (log.IsErrorEnabled)
                        {
                            log.ErrorFormat("GetDestinationDmsInfo Failed to get destination DmsInfo.");
                        }
                        //Failed to get destination DmsInfo.
                        destDMSInfo = new DmsInfo();
                    }

                    VManager.PutDestDMSInfoFromCache(useAbsolutePath, szdestfilename, destDMSInfo);
                }

                return destDMSInfo;
            }
            else return null;
        }

        /// <summary>
        /// Get destination dms by full destination file
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <param name="fullDestFile"></param>
        /// <returns></returns>
        public DmsInfo GetDestinationDmsInfo(DmsInfo dmsInfo, String fullDestFile)
        {
            //Get destination location
            DmsInfo destDMSInfo = new DmsInfo();
            destDMSInfo.LeafNodeKey = 0;
            // Unlike the action overload, the absolute-path flag here is derived from the path
            // itself through PathHelper.
            bool useAbsolutePath = PathHelper.IsUsedAbsolutePath(fullDestFile);
            string szdestfilename = fullDestFile;
            destDMSInfo.ReferencePath = destDMSInfo.FilePath = szdestfilename;

            DmsInfo destDmsInfoTmp = VManager.GetDestDMSInfoFromCache(useAbsolutePath, szdestfilename);
            if (destDmsInfoTmp != null)
            {
                destDMSInfo = destDmsInfoTmp;
            }
            else
            {
                // The failure and caching rules are the same as in the action overload.
                if (FileFoundResultCode.OK != VManager.GetDestDMSInfo(ref destDMSInfo, dmsInfo, useAbsolutePath, szdestfilename, SourceObjectItem))
                {
                    if (log.IsErrorEnabled)
                    {
                        log.ErrorFormat("GetDestinationDmsInfo Failed to get destination DmsInfo.");
                    }
                    //Failed to get destination DmsInfo.
                    destDMSInfo = new DmsInfo();
                }

                VManager.PutDestDMSInfoFromCache(useAbsolutePath, szdestfilename, destDMSInfo);
            }

            return destDMSInfo;

        }

        #endregion
        #region IDisposable Members


        /// <summary>
        /// Overrides should call this base. It clears only the factories: a VManager created
        /// earlier stays in use, but if none was created yet, the next VManager access throws.
        /// </summary>
        public virtual void Dispose()
        {
            CreateVManager = null;
            GetDmsHelper = null;
        }
        #endregion
    }
}
