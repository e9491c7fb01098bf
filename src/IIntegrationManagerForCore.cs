/*
 * Contract for posting a request as JSON and getting back a typed reply.
 */
using System.Threading.Tasks;

namespace DALTATO.Integration
{
    public interface IIntegrationManagerForCore
    {
        Task<IntegrationResponse<TResponse>> Post<TRequest, TResponse>(string url, string endPoint, TRequest request, bool withAuthorization);
    }
}
