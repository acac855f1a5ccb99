/*
 * Serves read-only report data under api/Report: a job preview and a checklist for a job key, and
 * a document matrix for a region and version. Each action first checks its input and returns
 * BadRequest with the logged model state if the input is invalid. It then runs the business call
 * on the thread pool, turning any exception into a logged 500.
 */
using VELTATIA.TRS.API.Core.Business;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class ReportController : BaseController
    {
        /// <summary>
        /// Wraps the injected instance, so every call returns that same ReportBusiness.
        /// </summary>
        private Func<ReportBusiness> _reportBusinessFunc;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ReportController(IHttpContextAccessor httpContextAccessor, ReportBusiness reportBusiness) : base(httpContextAccessor)
        {
            _reportBusinessFunc = () => reportBusiness;
        }


        [HttpGet]
        [Route("previewJob/{jobKey}")]
        public async Task<IActionResult> GetPreviewJob(long jobKey)
        {
            // Zero is accepted; only negative keys are rejected.
            if (jobKey < 0)
            {
                await LogErrorModelState("GetPreviewJob", Log, ModelState);
                return BadRequest(ModelState);
            }
            // A success returned inside the task is itself wrapped by this outer Ok; a failure is
            // passed back as is, so the client sees its status code.
            var result = await Task.Run<IActionResult>(() =>
            {
                try
                {
                    return Ok(_reportBusinessFunc().GetPreviewJob(jobKey));
                }
                catch (Exception e)
                {
                    Log.Error("GetPreviewJob throws exception", e);
                    return StatusCode((int)HttpStatusCode.InternalServerError);
                }
            });
            return result is OkObjectResult ? Ok(result) : result;

        }

        [HttpGet]
        [Route("checklist/{jobKey}/{jobType}/{region}/{version}")]
        public async Task<IActionResult> GetChecklist(long jobKey, string region, string version, string jobType)
        {
            if (jobKey < 0)
            {
                await LogErrorModelState("GetPreviewJob", Log, ModelState);
                return BadRequest(ModelState);
            }
            else
            {
                // The business call is synchronous. Task.Run moves it off the request thread, and
                // the try/catch inside the lambda handles its exceptions before they reach the
                // await.
                var result = await Task.Run<IActionResult>(() =>
                {
                    try
                    {
                        return Ok(_reportBusinessFunc().GetChecklist(jobKey));
                    }
                    catch (Exception e)
                    {
                        Log.Error("GetPreviewJob throws exception", e);
                        return StatusCode((int)HttpStatusCode.InternalServerError);
                    }
                });
                // Same wrapping as in GetPreviewJob: a success is nested inside another Ok, and a
                // 500 passes through unchanged.
                return result is OkObjectResult ? Ok(result) : result;
            }


        }
        
        [HttpGet]
        [Route("document-matrix/{region}/{version}")]
        public async Task<IActionResult> GetDocumentMatrix(string region, string version)
        {
            // Both values are required; a null or empty one gives BadRequest before any business
            // call is made.
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(version))
            {
                await LogErrorModelState("GetDocumentMatrix", Log, ModelState);
                return BadRequest(ModelState);
            }
            else
            {
                var result = await Task.Run<IActionResult>(() =>
                {
                    try
                    {
                        return Ok(_reportBusinessFunc().GetDocumentMatrix(region, version));
                    }
                    catch (Exception e)
                    {
                        Log.Error("GetDocumentMatrix throws exception", e);
                        return StatusCode((int)HttpStatusCode.InternalServerError);
                    }
                });
                return result is OkObjectResult ? Ok(result) : result;
            }
        }
    }
}
