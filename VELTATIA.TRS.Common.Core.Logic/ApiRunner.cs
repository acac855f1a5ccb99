using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Calls a route of the back end's API with a model as JSON, through the client given (whose
    /// base address points at the API).
    /// </summary>
    public class ApiRunner
    {
        private readonly HttpClient _client;

        public ApiRunner(HttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Sends the model with the chosen method of the client (PutAsync, PostAsync, ...) and throws
        /// HttpRequestException when the API does not answer with success.
        /// </summary>
        public async Task<HttpResponseMessage> RunAsync<TModel>(Func<HttpClient, Func<string, HttpContent, Task<HttpResponseMessage>>> method, string route, TModel model)
        {
            using (var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response = await method(_client)(route, content);
                response.EnsureSuccessStatusCode();
                return response;
            }
        }
    }
}
