/*
 * Attribute that attaches AuthorizeFilter, which TypeFilterAttribute creates through dependency
 * injection.
 */
using Microsoft.AspNetCore.Mvc;

namespace DALTATO.ApiCoreBase
{
    public class AuthorizeAttribute : TypeFilterAttribute
    {
        public AuthorizeAttribute():base(typeof(AuthorizeFilter))
        {
        }
    }
}
