/*
 * Serializes a request to UTF-8 JSON, posts it to the base URL joined with the endpoint, and wraps
 * the result in an IntegrationResponse.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DALTATO.Integration
{
    public class IntegrationManagerForCore : IIntegrationManagerForCore
    {
        /// <summary>
        /// A single client is shared by every instance, even though the app creates a new manager
        /// for each scope.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public async Task<IntegrationResponse<TResponse>> Post<TRequest, TResponse>(string url, string endPoint, TRequest request, bool withAuthorization)
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            HttpResponseMessage httpResponse = await _httpClient.PostAsync(url.TrimEnd('/') + "/" + endPoint, content);
            IntegrationResponse<TResponse> result = new IntegrationResponse<TResponse> { IsSucceded = httpResponse.IsSuccessStatusCode };
            // The body is deserialized only on a 2xx status; otherwise Response keeps its default.
            if (result.IsSucceded)
                result.Response = JsonConvert.DeserializeObject<TResponse>(await httpResponse.Content.ReadAsStringAsync());

            return result;
        }
    }
}
