/*
 * Base controller whose actions require an authenticated user through AuthorizeFilter, returning
 * 401 otherwise; its constructor only forwards dependencies to the base.
 */
using Microsoft.Extensions.Configuration;
using DALTATO.Integration;

namespace DALTATO.ApiCoreBase
{
    [Authorize()]
    public class DALTATOAuthorizedBaseController : DALTATOControllerBaseController
    {
        public DALTATOAuthorizedBaseController(IConfiguration configuration, IIntegrationManagerForCore integrationManager) : base(configuration, integrationManager)
        {
        }
    }
}
