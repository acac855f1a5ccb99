/*
 * Reads an application that is still being edited in eCTDXPress over HTTP and builds it into
 * viewer submissions. GetApplication posts an open request to the connection's API and
 * deserializes the returned interaction. It then hands the interaction's submissions, wrapped in
 * EctdXPressRepository, to an eCTD processor chosen by name. Every request goes through Post,
 * which forwards the current request's Authorization header and blocks on one shared HttpClient. A
 * connection counts as integrated only when it has a non-blank API address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using log4net;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.eCTDXPress.Service.Impl
{
    /// <summary>
    /// The viewer's side of eCTDXPress: a dossier still in progress is read from the eCTD API of
    /// its connection (ApiAddressUrl, application integration) on behalf of the signed-in user
    /// (the request's token and session), and turned into viewer submissions by the in-progress
    /// processor of its region and type. A connection without an API address is not integrated.
    /// </summary>
    public class EctdXPressService : BaseService, IEctdXPressService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EctdXPressService));
        /// <summary>
        /// One client serves every call and every instance, so its connections are reused across
        /// requests.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        private const string IntegrationRoute = "api/ectd/ApplicationIntegration/";

        public bool IsIntegrationMode(EctdConnection connection)
        {
            // A null connection and a blank address both give false.
            return !string.IsNullOrWhiteSpace(connection?.ApiAddressUrl);
        }

        public EctdApplication GetApplication(EctdConnection connection, EctdApplication application, EctdProcessMode mode, string leafId, string langCode,
            string expandNodeName, bool useCache, ReadModeType readMode = ReadModeType.Full)
        {
            if (!IsIntegrationMode(connection))
            {
                throw new InvalidOperationException($"The eCTDXPress connection '{connection?.Name}' has no API address.");
            }
            // Sequences joins the keys of the application's submissions, so keys "0000" and "0001"
            // give "0000,0001", and no submissions give an empty string. SessionId is null outside
            // an HTTP request.
            var option = new OpenOption
            {
                SessionId = HttpContext?.Items["SessionId"]?.ToString(),
                ApplicationName = application.Name,
                Sequences = string.Join(",", application.Submissions?.Keys ?? Enumerable.Empty<string>()),
                ExpandNode = expandNodeName,
                UseCache = useCache,
                ReadMode = readMode.ToString(),
                GetLockSection = true
            };
            // Post throws on a non-success status, and that is not caught here. A body of JSON
            // null gives a null interaction, which is logged and returned as null.
            var interaction = JsonConvert.DeserializeObject<ApplicationInteraction>(Post(connection, "OpenEctdApplication", option));
            if (interaction == null)
            {
                Log.WarnFormat("eCTDXPress gave no application {0}", application.Name);
                return null;
            }
            // The processor name is Stage, then Region in upper case (empty when null), then
            // DossierType or "Ectd" passed through ToSentenceCase, then "Processor". For example,
            // region "eu" contributes "EU".
            var processor = DIContainerAccess.Instance.Resolve<IEctdProcessor>(
                application.Stage + (application.Region ?? string.Empty).ToUpper() + (application.DossierType ?? "Ectd").ToSentenceCase() + "Processor");
            // The processor fills the passed application in place, and an empty leafId falls back
            // to the expanded node name.
            processor.Process(application, new EctdXPressRepository(interaction.Submissions), mode, langCode,
                string.IsNullOrEmpty(leafId) ? expandNodeName : leafId, string.Empty, readMode);
            return application;
        }

        /// <summary>Sets the eCTDXPress status of the leaves; false when eCTDXPress refused.</summary>
        public bool UpdateLeavesStatus(EctdConnection connection, long applicationKey, long submissionKey, List<UpdateLeafStatus> leaves)
        {
            try
            {
                // The response body is ignored. Only HttpRequestException, which a non-success
                // status raises, becomes false; other failures propagate.
                Post(connection, $"UpdateLeavesStatus/{applicationKey}/{submissionKey}", leaves);
                return true;
            }
            catch (HttpRequestException ex)
            {
                Log.Error($"eCTDXPress refused the leaf status of application {applicationKey} submission {submissionKey}", ex);
                return false;
            }
        }

        /// <summary>
        /// Resolved from the container on each use; it is null outside an HTTP request.
        /// </summary>
        private static HttpContext HttpContext => DIContainerAccess.Instance.Resolve<IHttpContextAccessor>()?.HttpContext;

        private static string Post(EctdConnection connection, string action, object body)
        {
            // The base address is trimmed and given exactly one trailing slash, so a base path
            // such as /xp keeps its last segment when the relative route is resolved against it.
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(connection.ApiAddressUrl.TrimEnd('/') + "/"), IntegrationRoute + action))
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            // Forwards the signed-in caller's header unchanged; outside a request no Authorization
            // header is sent.
            var authorization = HttpContext?.Request.Headers["Authorization"].ToString();
            if (!string.IsNullOrEmpty(authorization))
            {
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }
            // Blocks on the async calls and disposes the response after its body has been read.
            using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }
}
