/*
 * Serves the viewer's file endpoints. Preparing a document for viewing picks a copy handler from
 * its extension and marks audio or video files. An XML-based document is turned into text,
 * metadata and paging data for the client. Files are returned from the cache location, the
 * temporary download folder, the login session folder or a URL resolved by DocViewManager. Most
 * work is handed to the DocViewManager and DownloadBusiness instances taken from the DI container,
 * while configuration and login service are reached through delegates captured in the constructor.
 * HandleError maps DMS volume, authentication and access exceptions to 400 or 403 bodies with
 * localized messages.
 */
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Download;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FileFormat = VELTATIA.TRS.API.Viewer.Plugin.Business.FileFormat;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
	[Route("api/viewer/[controller]")]
	public class FileHandlingController : ViewerBaseController
	{
		/// <summary>
		/// A single static logger is shared by every controller instance and request.
		/// </summary>
		private static ILog _log = LogManager.GetLogger(typeof(FileHandlingController));
		/// <summary>
		/// Resource keys, not message text; VolumeNotFound and Unauthenticated pass them to
		/// CommonLocalizer with the volume or location as the format argument.
		/// </summary>
		private const string ERR_VolumeNotFound = "Err_VolumeNotFound";
		private const string ERR_AccessDenied = "Err_DmsAccessDenied";

		private DocViewManager _docViewManager;

		/// <summary>
		/// Returns the IConfiguration given to the constructor; being a protected delegate, a
		/// derived class can assign a different source without changing the methods that call it.
		/// </summary>
		protected Func<IConfiguration> GetConfiguration;

		protected Func<ILoginService> GetLoginService;

		/// <summary>
		/// Field initializers run before the constructor body, so this container lookup happens on
		/// every controller construction, ahead of the DocViewManager lookup.
		/// </summary>
		protected DownloadBusiness _downloadBusiness = DIContainerAccess.Instance.Resolve<DownloadBusiness>();

		public FileHandlingController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration, ILoginService loginService)
			: base(httpContextAccessor)
		{
			_docViewManager = DIContainerAccess.Instance.Resolve<DocViewManager>();
			GetConfiguration = () => configuration;
			GetLoginService = () => loginService;
		}

		/// <summary>
		/// Result rules: a missing or empty MaxNumbersCompareView setting leaves 0; a non-integer
		/// or a value outside 2 to 4 gives 4. For example, "3" gives 3, "6" gives 4, "abc" gives 4,
		/// and no setting gives 0.
		/// </summary>
		[HttpGet("GetMaxTabOpenByCompareview")]
		public async Task<IActionResult> GetMaxTabOpenByCompareview()
		{
			IActionResult result = null;
			var maxtab = 0;
			try
			{
				// The lambda assigns result from a thread-pool thread; awaiting the task
				// guarantees it is set before the return below.
				await Task.Factory.StartNew(() =>
				{
					var numbers = ViewerAppSettings.Configuration?.AppSettings.Settings?["MaxNumbersCompareView"];
					if (numbers != null && !string.IsNullOrEmpty(numbers.Value))
					{
						if (int.TryParse(numbers.Value, out maxtab))
						{
							if (maxtab < 2 || maxtab > 4)
							{
								maxtab = 4;
							}
						}
						else
						{
							maxtab = 4;
						}

					}
					result = Ok(maxtab);
				});
			}
			catch (Exception ex)
			{
				_log.Error("GetMaxTabOpenByCompareview", ex);
				// On failure the client still gets 200 with whatever maxtab held when the
				// exception occurred, so callers never see an error status here.
				result = Ok(maxtab);
			}
			return result;
		}


		[HttpGet("getPDFFileByBlob")]

		public ActionResult getPDFFileByBlob([FromQuery] DmsListViewItemModel item)
		{
			// With no cached path the combine below yields the cache folder itself, which
			// File.Exists reports as missing, so the request ends as 400.
			var itemPath = !string.IsNullOrEmpty(item.DestinationCachedPath) ? item.DestinationCachedPath : "";
			// The cached path is taken under the cache location and must stay inside it.
			var cacheLocation = Path.GetFullPath(CacheConfiguration.Instance.GetCacheLocation()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// GetFullPath collapses ".." segments before the prefix check, so a value such as
			// "..\other\x.pdf" resolves outside the cache and fails the test; the separator
			// appended above keeps a sibling folder like "cache2" from matching "cache".
			itemPath = Path.GetFullPath(Path.Combine(cacheLocation, itemPath));
			if (!itemPath.StartsWith(cacheLocation, StringComparison.OrdinalIgnoreCase) || !System.IO.File.Exists(itemPath))
			{
				return this.BadRequest(new { Response = "File not found" });
			}

			var bytes = System.IO.File.ReadAllBytes(itemPath);
			// The content type is taken from the query unchanged, and the whole file is held in
			// memory before sending.
			return this.File(bytes, item.ContentType);
		}

        
        /// <summary>
        /// Any failure, including the folder check below and a missing file, ends as 200 with an
        /// ApiResult whose Success is false and whose message is fixed. The exception itself is
        /// only written to the log.
        /// </summary>
        [HttpGet("downloadfile")]
        public async Task<IActionResult> DowloadFileOpen([FromQuery] DmsListViewItemModel item)
        {
            _log.Info("Start: Process download");
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            IActionResult returnFile = null;

            try
            {
                // Only the local copies that download-dms-file makes under the download folder are served.
                if (!Path.GetFullPath(item.FullPath).StartsWith(Path.Combine(Path.GetTempPath(), DownloadBusiness.DownloadFolderName) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    // Thrown so the catch below produces the same generic error body as an I/O
                    // failure.
                    throw new UnauthorizedAccessException("The requested file is outside the download folder.");
                }
                var memory = new MemoryStream();
                // FileMode.Open throws when the file does not exist; that exception is also caught
                // below.
                using (var stream = new FileStream(item.FullPath, FileMode.Open))
                {
                    await stream.CopyToAsync(memory);
                }
                // Rewinding is required because CopyToAsync leaves the position at the end;
                // without it the response body would be empty.
                memory.Position = 0;

                returnFile = File(memory, item.ContentType);
            }
            catch (Exception ex)
            {
                returnFile = Ok(new ApiResult()
                {
                    Success = false,
                    Messages = new System.Collections.Generic.List<ErrorMessage>()
                        {
                            new ErrorMessage()
                            {
                                Success = false,
                                Message = "Error occurred when processing download document.",
                            }
                        }
                });
                _log.Error("Error occurred when processing download document.", ex);
            }


            return returnFile;
        }

        /// <summary>
        /// Runs ProcessPreparation and always answers 200 except for argument errors, which go to
        /// InternalServer. Awaiting the task rethrows the lambda's original exception type, so the
        /// catch clauses match it directly.
        /// </summary>
        [HttpPost("preparation")]
        public async Task<IActionResult> Post(FileCopyInfo fileInformation)
        {
            _log.Info("Start: Process preparation");
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            IActionResult result = null;

            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var preparedResult = ProcessPreparation(fileInformation);
                    // Only a failure with no messages is filled in: the request's
                    // NotificationMessage if set, otherwise the two resource keys
                    // "Access.Feature.error" and "Menu.Node.OpenDocument" for the client to
                    // localize.
                    if (!preparedResult.Success && preparedResult.Messages.Count == 0)
                    {
                        System.Collections.Generic.List<ErrorMessage> errors = new System.Collections.Generic.List<ErrorMessage>();
						if (!string.IsNullOrEmpty(fileInformation.NotificationMessage))
						{
							errors.Add(new ErrorMessage {
								Success = false,
								Message = fileInformation.NotificationMessage
							});
						}
						else{
							errors.Add(new ErrorMessage
							{
								Success = false,
								Message = "Access.Feature.error"
							});
							errors.Add(new ErrorMessage
							{
								Success = false,
								Message = "Menu.Node.OpenDocument"
							});
						}
                        preparedResult.Messages = errors;
                    }
                    result = Ok(preparedResult);
                });
            }
            catch (ArgumentException argEx)
            {
                _log.Error("Error occurred when processing preparation for launching document.", argEx);
                result = InternalServer(argEx);
            }
            catch (Exception ex)
            {
                // Other exceptions, including those ProcessPreparation rethrows, become a failed
                // ApiResult carrying the raw exception message.
                result = Ok(new ApiResult()
                {
                    Success = false,
                    Messages = new System.Collections.Generic.List<ErrorMessage>()
                        {
                            new ErrorMessage()
                            {
                                Success = false,
                                Message = ex.Message
                            }
                        }
                });
            }
            finally
            {
                _log.Info("End: Process preparation");
            }


            return result;
        }

		/// <summary>
		/// Steps: RetrieveFileInfo fills and validates fileInformation using localized resources.
		/// Then the extension picks a copy handler, the handler copies the file, and the extension
		/// is checked against configured media lists. fileInformation is returned in Result only
		/// when both the retrieval and the copy succeed.
		/// </summary>
		private ApiResult ProcessPreparation(FileCopyInfo fileInformation)
		{
			var result = new ApiResult();

			try
			{
				var resource = new System.Collections.Generic.Dictionary<string, string>();
				resource = ResourcesHelper.GetResource(ViewerLocalizer);
				result.Success = _docViewManager.RetrieveFileInfo(fileInformation, resource);
				if (result.Success)
				{
					if (string.IsNullOrEmpty(fileInformation.extension))
					{
						fileInformation.extension = System.IO.Path.GetExtension(fileInformation.Url.Split('?')[0]).Trim('.');
					}

					var mimeType = FileFormat.Instance.GetMIMETypeByExtension(fileInformation.extension);

					// Image MIME types share one handler name; anything else uses the upper-cased
					// extension, e.g. "pdf" becomes "PDF" and is looked up as "PDFHandler".
					var handlerName = !string.IsNullOrEmpty(mimeType) && mimeType.StartsWith("image")
						? "Image"
						: fileInformation.extension.Trim('.').ToUpper();

					var extensions = DIContainerAccess.Instance.Resolve<ExtHandlerInfo>();
					// When a handler list is registered and lacks the name, the empty name makes
					// the lookup below use the plain "Handler" key. Without a registered list, the
					// specific name is tried and the null check falls back to it instead.
					if (extensions != null && extensions.Handlers != null &&
					    extensions.Handlers.FirstOrDefault(h => h == handlerName + "Handler") == null)
					{
						// No registed hander then use Default Handler
						handlerName = "";
					}
					var handler = DIContainerAccess.Instance.Resolve<AbstractCopyFile>(handlerName + "Handler");
					if (handler == null)
					{
						handler = DIContainerAccess.Instance.Resolve<AbstractCopyFile>("Handler");
					}

					// The copy result replaces the retrieval result, but the media flags below are
					// still set on fileInformation even when the copy fails.
					result.Success = handler.Copy(fileInformation);

					var mediaTypeConfg = GetConfiguration() ;
					var extVideo = mediaTypeConfg?.GetSection("MediaTypes:Video").Get<string[]>();
					var extAuxio = mediaTypeConfg?.GetSection("MediaTypes:Audio").Get<string[]>();

					var isMediaFile = false;
					var mediaType = "";
					// Configured entries are compared with a leading dot and exact, case-sensitive
					// matching, e.g. "mp4" is looked up as ".mp4" and would not match ".MP4".
					// Video is checked first.
					var extension = fileInformation.extension.StartsWith(".") ? fileInformation.extension : "."+fileInformation.extension;
					if (extVideo.Contains(extension))
					{
						mediaType = "Video";
						isMediaFile = true;
					}else if (extAuxio.Contains(extension))
					{
						mediaType = "Audio";
						isMediaFile = true;
					}

					fileInformation.IsMediaFile = isMediaFile;
					fileInformation.MediaType = mediaType;

					if (result.Success)
					{
						result.Result = new System.Collections.Generic.List<object>()
						{
							fileInformation
						};
					}
				}
			}
			catch (Exception ex)
			{
				// Only messages containing these markers become a failed result, with the message
				// in MessageSubject. That non-empty list stops Post from adding its default
				// messages, and every other exception is thrown on to Post.
				if (ex.Message.ToString().Contains("NotMapping") || ex.Message.ToString().Contains("FileNotFound") || ex.Message.ToString().Contains("OpenELNEREN.NotCompiled"))
				{
					return new ApiResult()
					{
						Success = false,
						Messages = new System.Collections.Generic.List<ErrorMessage>()
						{
							new ErrorMessage(){
								MessageSubject = ex.Message.ToString()
							}
						}
					};
				}
				throw ex;
			}

			return result;
		}

		[HttpPost("xml-content")]
		public async Task<IActionResult> DownloadXml(FileCopyInfo fileInformation)
		{
			// The timer wraps the whole action, including validation failures and errors, and
			// stops when the using block is disposed.
			using (LogTimerFactory.DMSTimer(_log, "DownloadXml"))
			{
				try
				{
					_log.Info("Start: Process xml");
					if (!ModelState.IsValid)
					{
						return BadRequest(ModelState);
					}
					IActionResult result = null;
					await Task.Factory.StartNew(() =>
					{
						string xmlObject = "";
						object xmlObjectMetadata = null;
						object elnerenPagination = null;
						bool isClinicalAssessment;
						// The returned object is dynamic, so StrConents, XmlObjects and
						// PaginationInfo are bound by name at run time. If it is null the response
						// still carries isClinicalAssessment from the out parameter, with empty
						// content and null metadata and paging.
						dynamic elnerenObject = _docViewManager.TransformElnerenContent(fileInformation, out isClinicalAssessment);
						if (elnerenObject != null)
						{
							xmlObject = elnerenObject.StrConents;
							xmlObjectMetadata = elnerenObject.XmlObjects;
							elnerenPagination = elnerenObject.PaginationInfo;
						}

						var returnModel = new
						{
							fileContent = xmlObject,
							isClinicalAssessment = isClinicalAssessment,
							xmlObjectMetadata,
							elnerenPagination
						};
						result = Ok(returnModel);
					}
					);
					return result;
				}
				catch (Exception ex)
				{
					// Any failure, including one from the transform, is logged and returned
					// through InternalServer rather than HandleError.
					_log.Error("Error occurred when processing preparation for launching document.", ex);
					return InternalServer(ex);
				}
				finally
				{
					_log.Info("End: Process xml");
				}
			}
		}


		/// <summary>
		/// streamId is a path relative to the current login's common session folder, and its
		/// extension picks the MIME type, e.g. "a/b.mp4" is served with the MIME type mapped to
		/// "mp4". The true argument enables range requests, so media players can seek.
		/// </summary>
		[HttpGet("get-stream-with-contenttype")]
		[TrsResponseCache()]
		public IActionResult GetStreamWithContentType([FromQuery]string streamId)
		{
			using (LogTimerFactory.DMSTimer(_log, "GetStreamWithContentType"))
			{
				_log.Info("Start: Process GetStreamWithContentType");

				if (!ModelState.IsValid || string.IsNullOrEmpty(streamId))
				{
					return BadRequest(ModelState);
				}

				try
				{
					var fileExt = Path.GetExtension(streamId).Trim('.');

					var path = Path.Combine(GetLoginService().CommonSessionFolder, streamId);

					var mimeType = FileFormat.Instance.GetMIMETypeByExtension(fileExt);
					return PhysicalFile(path, mimeType, true);
				}
				catch (Exception exc)
				{
					return HandleError(exc);
				}
			}
		}

		/// <summary>
		/// The incoming url is first resolved by DocViewManager to a local path. A missing file is
		/// raised as a plain exception, which HandleError passes to InternalServer because it
		/// matches none of the DMS exception types.
		/// </summary>
		[HttpGet("download")]
		[AllowAnonymous]
        [TrsResponseCache()]
		public IActionResult Download([FromQuery]string url)
		{
			using (LogTimerFactory.DMSTimer(_log, "Download"))
			{
				if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(url))
				{
					return BadRequest(ModelState);
				}
				try
				{
					url = _docViewManager.ResolvedUrl(url);
					if (!System.IO.File.Exists(url))
					{
						throw new Exception ("Non-existing File");
					}
					// Served as generic binary with range support, whatever the real file type is.
					return PhysicalFile(url, "application/octet-stream", true);
				}
				catch (Exception ex)
				{
					_log.Error("Error occurred when processing preparation for downloading document.", ex);
					return HandleError(ex);
				}
				finally
				{
					_log.Info("End: Process preparation");
				}
			}
		}


        /// <summary>
        /// The business call sits outside the try block, so its exceptions are not routed through
        /// HandleError. An empty path from it is answered with 404; otherwise the local path is
        /// returned in FullPath.
        /// </summary>
        [HttpPost("download-dms-file")]
        [TrsResponseCache()]
        public async Task<IActionResult> DownloadDmsFile(DownloadRequest item)
        {
            using (LogTimerFactory.DMSTimer(_log, "DownloadDmsFile"))
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                if (item == null || string.IsNullOrEmpty(item.FullPath))
                {
                    return BadRequest(ModelState);
                }

                var result = _downloadBusiness.DownloadDmsFile(item.FullPath, item.InitialID, item.Version);

                if (string.IsNullOrEmpty(result))
                {
                    return NotFound();
                }

                try
                {
                    return Ok(new
                    {
                        FullPath = result
                    });
                }
                catch (Exception exc)
                {
                    return HandleError(exc);
                }
            }
        }


      

	  [HttpPost("prepare-filestream-single-download")]
	   public async Task<IActionResult> PrepareFileStreamSingleDownload(OutlineTreeDownloadRequest request)
	  {
		IActionResult result = null;
			try
			{
				// The download privilege is checked through the container's UserPrivilegeBusiness
				// before anything is prepared; a false result ends the request with 401.
				bool isAvailabeDownload = await DIContainerAccess.Instance.ResolveFunc<UserPrivilegeBusiness, Task<bool>>(e => e.CheckPriviledgeDownloadFile());
				if (!isAvailabeDownload)
				{
					var unauthorizedResult = Unauthorized();
					result = unauthorizedResult;
					return unauthorizedResult;
				}
				var resource = ResourcesHelper.GetResource(ViewerLocalizer);
					var apiResult = new ApiResult();
					
					var response = _docViewManager.PrepareFileStreamSingleDownload(request, resource);
					apiResult.Success = true;
					apiResult.Result = new System.Collections.Generic.List<object>()
						{
							new
							{
								FullPath = response
							}
						};
					result = Ok(apiResult);
				
			}
			catch (Exception ex)
			{
				_log.Error("Error when PrepareFileStreamSingleDownload", ex);
				// Failures still return 200, with Success false and the exception message in
				// MessageSubject.
				result = Ok(new ApiResult()
					{
						Success = false,
						Messages = new System.Collections.Generic.List<ErrorMessage>()
					{
						new ErrorMessage(){
							MessageSubject = ex.Message
						}
					}
					});
			}
			
			return result;
	    }


        [HttpPost("get-download-group-submission-folder")]
        [TrsResponseCache()]
        public async Task<IActionResult> GetDownloadGroupSubmissionFolder(DownloadDossierRequest item)
        {
            using (LogTimerFactory.DMSTimer(_log, "GetDownloadGroupSubmissionFolder"))
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                if (item == null)
                {
                    return BadRequest(ModelState);
                }

                // A null folder result is answered with 404, while any non-null object is returned
                // as it is.
                var result = _downloadBusiness.GetDownloadGroupSubmissionFolder(item.DossierKey);

                if (result == null)
                {
                    return NotFound();
                }

                try
                {
                    return Ok(result);
                }
                catch (Exception exc)
                {
                    return HandleError(exc);
                }
            }
        }

		/// <summary>
		/// Exceptions are tested by type in order: a missing volume gives 400. Unauthenticated and
		/// access-denied both give 403, but only access-denied passes a location. Anything else is
		/// logged and sent to InternalServer.
		/// </summary>
		internal IActionResult HandleError(Exception ex)
		{
			if (ex is VolumeNotFoundException)
			{
				return VolumeNotFound((ex as VolumeNotFoundException).Volume);
			}
			if (ex is DmsUnauthenticatedException)
			{
				var exception = ex as DmsUnauthenticatedException;
				return Unauthenticated(exception.Driver, exception.Volume, string.Empty);
			}
			if (ex is DmsAccessDeniedException)
			{
				var accessException = ex as DmsAccessDeniedException;
				return Unauthenticated(accessException.Driver, accessException.Volume, accessException.Location);
			}

			_log.Error(ex);
			return InternalServer(ex);
		}

		protected IActionResult VolumeNotFound(string volume)
		{
			var message = this.CommonLocalizer.GetString(ERR_VolumeNotFound, volume);
			// ErrorCode 2 marks a missing volume, set apart from code 1 used for authentication
			// and access errors.
			return BadRequest(new DmsFaultModel
			{
				ErrorCode = 2,
				Message = message,
			});
		}

		protected virtual IActionResult Unauthenticated(string driverName, string volume, string location)
		{
			// The message names the location when one is given and the volume otherwise, e.g. an
			// unauthenticated error always shows the volume because it passes an empty location.
			var message = this.CommonLocalizer.GetString(ERR_AccessDenied, string.IsNullOrEmpty(location) ? volume : location);
			var model = new DmsUnauthenticatedModel
			{
				ErrorCode = 1,
				Driver = driverName,
				Volume = volume,
				Location = location,
				Message = message,
			};
			return StatusCode(403, model);
		}
	}
}
