// Stand-in for the client of the FDA ESG NextGen submission API (an outside server that cannot be
// reached here). The gateway is played by a local outbox folder that the "ESGNextGen.OutboxPath"
// setting names (relative to the program's folder): a submission's package lies in the subfolder of
// its core id. The API host must point at this machine. Signing in computes a token from the account;
// the acknowledgements are worked out from the package: ACK1 once the gateway holds it (files counted,
// read through and summed), ACK2 once every file of it was read, ACK3 only when the center's answer
// (acks/ACK3.txt) lies beside it. Each acknowledgement's text is written to the acks subfolder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;

namespace VELTATIA.TRS.Viewer.SubmissionGateway.ESGNextGen.Service.Impl
{
    public class InvokeESGNextGenApi
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string ACKS_FOLDER = "acks";
        private readonly string _apiHost;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _email;
        private readonly string _outboxPath;
        private string _accessToken;

        /// <summary>The proxy is not used here; an empty outbox path takes the setting's.</summary>
        public InvokeESGNextGenApi(string apiHost, string proxy, string clientId, string clientSecret, string email, string outboxPath)
        {
            _apiHost = apiHost;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _email = email;
            _outboxPath = Path.GetFullPath(string.IsNullOrEmpty(outboxPath) ? ViewerAppSettings.GetConfigValue("ESGNextGen.OutboxPath", "ESGNextGenOutbox") : outboxPath, AppContext.BaseDirectory);
        }

        /// <summary>Signs the account in: a token of the client id and e-mail, keyed with the secret, for this minute.</summary>
        public string GetAccessToken()
        {
            if (!Uri.TryCreate(_apiHost, UriKind.Absolute, out var host) || !(host.IsLoopback || string.Equals(host.Host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException("The gateway API host '" + _apiHost + "' is not on this machine.");
            }
            if (new[] { _clientId, _clientSecret, _email }.Any(string.IsNullOrEmpty))
            {
                throw new InvalidOperationException("The gateway account is incomplete.");
            }
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_clientSecret)))
            {
                _accessToken = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(_clientId + "|" + _email + "|" + DateTime.UtcNow.ToString("yyyyMMddHHmm"))));
            }
            return _accessToken;
        }

        public Task<List<ESGNextGenStatusDetail>> GetAcknowledgementsAsync(string coreId, long submissionId)
        {
            return Task.Run(() =>
            {
                var folder = SubmissionFolder(coreId);
                var acks = Directory.CreateDirectory(Path.Combine(folder, ACKS_FOLDER)).FullName;
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Where(f => !f.StartsWith(acks + Path.DirectorySeparatorChar, StringComparison.Ordinal)).OrderBy(f => f, StringComparer.Ordinal).ToList();
                var digests = new StringBuilder();
                long size = 0;
                var received = 0;
                foreach (var file in files)
                {
                    try
                    {
                        using (var stream = File.OpenRead(file))
                        using (var sha = SHA256.Create())
                        {
                            digests.AppendLine(Convert.ToHexString(sha.ComputeHash(stream)) + "  " + Path.GetRelativePath(folder, file));
                            size += stream.Length;
                            received++;
                        }
                    }
                    catch (IOException ex)
                    {
                        Log.Warn("The gateway cannot read " + file, ex);
                    }
                }
                var fileType = string.Join(",", files.Select(f => Path.GetExtension(f).TrimStart('.').ToLowerInvariant()).Where(e => e.Length > 0).Distinct().OrderBy(e => e));
                var uploaded = files.Count == 0 ? Directory.GetLastWriteTime(folder) : files.Max(File.GetLastWriteTime);
                var details = new List<ESGNextGenStatusDetail>();
                void Ack(string type, string subject, DateTime receipt, string content)
                {
                    var path = Path.Combine(acks, type + ".txt");
                    if (content != null)
                    {
                        File.WriteAllText(path, subject + Environment.NewLine + content);
                    }
                    details.Add(new ESGNextGenStatusDetail
                    {
                        SubmissionGatewayId = submissionId, AckType = type, Subject = subject, FromAddress = "esg@" + new Uri(_apiHost).Host, ToAddress = _email,
                        FileType = fileType, FileCountIdentified = files.Count, FileCountReceived = received, TotalFileSize = size.ToString(),
                        OriginationDateTime = uploaded, CenterReceiptDateTime = receipt, RawContentPath = path
                    });
                }

                Ack("ACK1", "Receipt of submission " + coreId + ": " + received + " of " + files.Count + " file(s), " + size + " byte(s)", uploaded, digests.ToString());
                if (files.Count > 0 && received == files.Count)
                {
                    var ack2 = Path.Combine(acks, "ACK2.txt");
                    var delivered = File.Exists(ack2) ? File.GetLastWriteTime(ack2) : DateTime.Now;
                    Ack("ACK2", "Submission " + coreId + " delivered to the center", delivered, File.Exists(ack2) ? null : digests.ToString());
                }
                var ack3 = Path.Combine(acks, "ACK3.txt");
                if (File.Exists(ack3))
                {
                    Ack("ACK3", File.ReadLines(ack3).FirstOrDefault() ?? string.Empty, File.GetLastWriteTime(ack3), null);
                }
                return details;
            });
        }

        /// <summary>
        /// The center's answer as a file to download (downloads/core id/ACK3.txt of the outbox); null
        /// when the center has not answered, or its answer does not hold the message asked for.
        /// </summary>
        public string GetPathACK3(string coreId, string message)
        {
            var ack3 = Path.Combine(SubmissionFolder(coreId), ACKS_FOLDER, "ACK3.txt");
            if (!File.Exists(ack3))
            {
                return null;
            }
            var content = File.ReadAllText(ack3);
            if (!string.IsNullOrEmpty(message) && content.IndexOf(message, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return null;
            }
            var download = Path.Combine(Directory.CreateDirectory(Path.Combine(_outboxPath, "downloads", coreId)).FullName, "ACK3.txt");
            File.WriteAllText(download, content);
            return download;
        }

        /// <summary>The package folder of the core id; a call before signing in, or for a core id the gateway does not hold, fails.</summary>
        private string SubmissionFolder(string coreId)
        {
            if (_accessToken == null)
            {
                throw new InvalidOperationException("The gateway API is not signed in.");
            }
            if (string.IsNullOrWhiteSpace(coreId) || coreId != Path.GetFileName(coreId) || coreId.Trim('.').Length == 0 || coreId == "downloads")
            {
                throw new ArgumentException("'" + coreId + "' is no core id.", nameof(coreId));
            }
            var folder = Path.Combine(_outboxPath, coreId);
            if (!Directory.Exists(folder))
            {
                throw new InvalidOperationException("The gateway holds no submission " + coreId + ".");
            }
            return folder;
        }
    }
}
