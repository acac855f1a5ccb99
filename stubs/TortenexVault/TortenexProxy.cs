// Stand-in for the Tortenex Vault REST client the viewer uses to query a Tortenex (Vault) repository.
// No Tortenex Vault server can be had here: every request fails with TortenexUnavailableException, so
// the callers take their "repository not reachable" paths. The endpoint is the viewer setting
// "Tortenex.<volume>.EndPoint" (empty when not set).
using System;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Viewer.Entity.TortenexVault
{
    public class TortenexProxy
    {
        public TortenexProxy(DmsCredential dmsCredential, string volume, TrsUser user = null)
        {
            Settings = new TortenexProxySettings
            {
                EndPoint = ViewerAppSettings.GetViewerConfigValue($"Tortenex.{volume}.EndPoint", string.Empty)
            };
        }

        public TortenexProxySettings Settings { get; }

        public T GetRequest<T>(string api)
        {
            throw new TortenexUnavailableException(api);
        }

        public T GetRequestByFullUrl<T>(string url)
        {
            throw new TortenexUnavailableException(url);
        }

        public T GetQuery<T>(string query)
        {
            throw new TortenexUnavailableException(query);
        }
    }

    public class TortenexProxySettings
    {
        public string EndPoint { get; set; }
    }

    public class TortenexUnavailableException : InvalidOperationException
    {
        public TortenexUnavailableException(string request)
            : base($"No Tortenex Vault server is available here; the request '{request}' was not sent.")
        {
        }
    }
}
