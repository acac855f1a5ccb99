/*
 * Helps the publication framework find and inspect objects in a document management system. Every
 * DMS call goes through a lazily obtained service helper. It supplies the DMS manager used for
 * volume lookup and login, and the meta repositories, which are opened per call and disposed
 * afterwards. Lookup methods log in to the volume before they query. The content-type methods only
 * inspect a DmsFile's type strings, and GetDmsRendition only inspects node objects.
 */
using System;
using System.Collections;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using log4net;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.Pub.Framework.Logic.Utilities
{
    public class DmsHelperUtilities : IDmsHelperUtilities
    {
        #region Fields

        private IServiceHelper _serviceHelper;

        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection when the
        /// field is initialized.
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        
        public DmsHelperUtilities() { }

        #region Dependencies

        /// <summary>
        /// Unity fills this factory through the Dependency attribute; the ServiceHelper getter
        /// below calls it.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper ServiceHelper
        {
            get
            {
                // The factory runs on first use and a non-null result is kept; a null result makes
                // the next read call the factory again. With no factory injected, the getter
                // returns null, and every method that uses ServiceHelper then throws
                // NullReferenceException.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }
        #endregion

        /// <summary>
        ///  Logs in to the volume and looks up the dms object for the given file name,
        ///  retrying with a trailing backslash if nothing was found.
        /// </summary>
        public DmsObject FlexibleGetDmsObject(DmsVolume vol, string fileName, out bool couldLogin)
        {
            // The lookup below uses this volume-relative form of fileName together with vol, while
            // login receives the full fileName.
            string serverlessPath = ServiceHelper.DmsManager.GetFullNameWithoutVolume(fileName);
            DmsObject dmsObject = null;
            if (ServiceHelper.DmsManager.LoginProcedure(vol, fileName))
            {
                couldLogin = true;
                try
                {
                    using (LogTimerFactory.DMSTimer(Log, "FlexibleGetDmsObject"))
                    using (IDmsMetaRepository dr = ServiceHelper.GetDmsMetaRepository())
                    {
                        dmsObject = dr.VolumeGetDmsObjectFromID(vol, serverlessPath);
                        if (dmsObject == null)
                        {
                            // The retry happens only when the first lookup found nothing and the
                            // path has no trailing backslash: docs\report is retried as
                            // docs\report\, but docs\report\ is not retried. A second miss returns
                            // null with couldLogin still true.
                            if (!(serverlessPath.EndsWith("\\")))
                            {
                                serverlessPath = serverlessPath + "\\";
                                dmsObject = dr.VolumeGetDmsObjectFromID(vol, serverlessPath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and rethrown, so callers see the original exception; a
                    // failed login, by contrast, is reported through couldLogin and a null result
                    // without throwing.
                    if (Log.IsErrorEnabled)
                        Log.Error("FlexibleGetDmsObject threw exception: ", ex);
                    throw;
                }
            }
            else
            {
                couldLogin = false;
                return null;
            }
            return dmsObject;
        }

        public string GetPdfContentType(DmsFile file)
        {
            // The primary content type is used first if it contains "pdf" in any case, and it is
            // returned with its original casing.
            if (file.ContentType.ToLower().IndexOf("pdf", StringComparison.Ordinal) != -1)
            {
                return file.ContentType;
            }

            var typeList = new ArrayList();
            foreach (string type in file.ContentTypes)
            {
                if (type.ToLower().IndexOf("pdf", StringComparison.Ordinal) != -1)
                {
                    // An exact "pdf" or "application/pdf" is returned at once; other types that
                    // contain "pdf" are kept, and the first of them is returned. Example:
                    // "x-pdf-a" then "application/pdf" returns "application/pdf"; "x-pdf-a" then
                    // "pdf/archive" returns "x-pdf-a". An empty string means no PDF type was
                    // found.
                    if (type.ToLower() == "pdf" || type.ToLower() == "application/pdf")
                    {
                        return type;
                    }

                    typeList.Add(type);
                }
            }
            if (typeList.Count > 0)
            {
                return typeList[0].ToString();
            }
            return String.Empty;
        }

        public bool HasPdfContentType(DmsFile dmsFile)
        {
            // This is a case-insensitive substring test over ContentTypes only; unlike
            // GetPdfContentType, it does not check the primary ContentType.
            foreach (string ctype in dmsFile.ContentTypes)
            {
                if (ctype.ToLower().IndexOf("pdf", StringComparison.Ordinal) != -1)
                    return true;
            }

            return false;
        }

        public bool HasContentType(DmsFile dmsFile, string checkType)
        {
            foreach (string ctype in dmsFile.ContentTypes)
            {
                // This overload's substring match is case-sensitive and culture-sensitive: "pdf"
                // matches "application/pdf" but not "PDF".
                var index = ctype.IndexOf(checkType);
                if (index >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        public DmsFolder GetDmsFolderFromPath(string path)
        {
            // A path whose volume cannot be resolved returns null without logging in.
            DmsVolume dmsVol = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(path);
            DmsFolder dmsFolder;
            if (dmsVol != null)
            {
                // Very quick hack check if the path is heading to a new location. 
                string tsLocation = null;
                using (var r = ServiceHelper.GetDmsMetaRepository())
                {
                    // Finds the endpoint key whose mapped driver name equals this volume's
                    // repository driver, ignoring case; with no match, the key is null and is
                    // passed on as null.
                    var tsEndpointSpecifier = 
                        r.EndPointToDriver.Where(x => 
                           string.Compare(x.Value, ServiceHelper.DmsManager.GetDriverName(dmsVol.DmsRepositoryName), true) == 0)
                            .Select(x => x.Key).FirstOrDefault();

                    // Only endpoints that require a login location receive the full path for
                    // login; for all others, login receives null.
                    if (r.IsRequiredLoginLocation(tsEndpointSpecifier))
                        tsLocation = path;
                }
                if (ServiceHelper.DmsManager.LoginProcedure(dmsVol, tsLocation))
                {
                    try
                    {
                        using (LogTimerFactory.DMSTimer(Log, "GetDmsFolderFromPath"))
                        using (IDmsMetaRepository dr = ServiceHelper.GetDmsMetaRepository())
                        {
                            var p = ServiceHelper.DmsManager.GetFullNameWithoutVolume(path);

                            dmsFolder = dr.VolumeCreateFolderCascade(dmsVol, p, true, null);
                            return dmsFolder;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike FlexibleGetDmsObject, this method logs the exception and does not
                        // rethrow it, so both an error and a failed login end with a null result.
                        if (Log.IsErrorEnabled)
                            Log.Error("GetDmsFolderFromPath threw exception: ", ex);
                    }
                }
            }
            dmsFolder = null;
            return dmsFolder;
        }

        public IDmsRendition GetDmsRendition(IPubNode pubNode)
        {
            if (pubNode == null)
            {
                return null;
            }
            
            // The checks run in this order, so a node that implements IDocumentNode uses its
            // document's rendition even if it also implements another interface.
            if (pubNode is IDocumentNode)
            {
                return (pubNode as IDocumentNode).Document.DmsRendition;
            }
            
            if (pubNode is ITableNode)
            {
                var tableNode = pubNode as ITableNode;
                // For table nodes the PDF rendition comes first; the Word rendition is used only
                // when there is no PDF rendition, and null is returned when neither exists.
                if (tableNode.TableContent.PdfDocument != null)
                {
                    return tableNode.TableContent.PdfDocument;
                }
                if (tableNode.TableContent.WordDocument != null)
                {
                    return tableNode.TableContent.WordDocument;
                }
            }
            else if (pubNode is IOutlineNode)
            {
                var outlineNode = pubNode as IOutlineNode;
                // An outline node with ID 0 uses its volume's output rendition; any other outline
                // node uses its document's rendition if it has a document, otherwise null.
                if (outlineNode.ID == 0)
                {
                    return outlineNode.Volume.OutputDmsRendition;
                }
                if (outlineNode.Document != null)
                {
                    return outlineNode.Document.DmsRendition;
                }
            }
            return null;
        }

        public System.Collections.Generic.IList<string> GetDmsFileVersions(IPubNode pubNode)
        {
            IList<string> versions = new List<string>();
            // Only document nodes and outline nodes with an attachment are looked up; any other
            // node type, or a volume that cannot be found, returns an empty list. pubNode must be
            // non-null, and a qualifying node must have a Document with a DmsDocument.
            if (pubNode.NodeType == NodeType.DocumentNode
                || (pubNode.NodeType == NodeType.OutlineNode && (pubNode as IOutlineNode).HasAttachment))
            {
                string dms = pubNode.Document.DmsDocument.Dms;
                string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dms);
                var vol = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint,pubNode.Document.DmsDocument.Volume);
                
                if (vol != null)
                {
                    using (IDmsMetaRepository dr = ServiceHelper.GetDmsMetaRepository())
                    {
                        // A lookup that finds nothing, or finds something that is not a DmsFile,
                        // leaves the list empty.
                        var dmsFile = dr.VolumeGetDmsObjectFromLabel(vol, pubNode.Document.DmsDocument.InitialID, pubNode.Document.BindVersion) as DmsFile;
                        if (dmsFile != null)
                            versions = dmsFile.Versions;
                    }
                }
            }

            return versions;
        }
    }
}
