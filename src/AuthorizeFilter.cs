/*
 * Authorization filter that answers any request from an unauthenticated user with 401
 * Unauthorized; it checks authentication only, not roles or claims.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace DALTATO.ApiCoreBase
{
    public class AuthorizeFilter : IAuthorizationFilter
    {
        public AuthorizeFilter()
        {
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (!context.HttpContext.User.Identity.IsAuthenticated)
                context.Result = new UnauthorizedResult();
        }
    }
}
