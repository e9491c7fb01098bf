/*
 * Base API controller that reads per-request context from custom HTTP headers and turns exceptions
 * into problem+json responses. The header-backed properties read Request.Headers again on every
 * access, so they work only while a request is in flight. Each returns false, 0 or an empty string
 * when its header is absent. ActionDate and GetClientDateTime share GetTimeZoneInfo, which derives
 * a time zone from the countryCode header. GetProblem maps exception types to status codes; for
 * server-side failures it calls LogException, which posts the exception through the injected
 * integration manager and folds the returned id into the response title.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NodaTime.TimeZones;
using DALTATO.Integration;

namespace DALTATO.ApiCoreBase
{
    /// <summary>
    /// [controller] resolves to the class name without its Controller suffix. [ApiController] gives
    /// every derived controller automatic 400 responses for invalid models and inferred binding
    /// sources.
    /// </summary>
    [Route("[controller]")]
    [ApiController]
    public class DALTATOControllerBaseController : ControllerBase
    {
        /// <summary>
        /// Read only by LogException, for the logging service URL and endpoint.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly IIntegrationManagerForCore _integrationManager;
        public DALTATOControllerBaseController(IConfiguration configuration, IIntegrationManagerForCore integrationManager)
        {
            _configuration = configuration;
            _integrationManager = integrationManager;
        }

        /// <summary>
        /// Current UTC time shifted into the client's zone from the countryCode header, or into
        /// server local time without that header; every read recomputes it.
        /// </summary>
        public DateTime ActionDate 
        { 
            get { return GetClientDateTime(DateTime.UtcNow); } 
        }

        public bool IsSendMail
        {
            get
            {

                bool sendMailValue = false;
                if (Request.Headers.TryGetValue("IsSendMail", out StringValues listValue))
                {
                    // Select is lazy, so FirstOrDefault parses only the first header value. A
                    // value that bool.Parse can't read, such as yes, throws FormatException
                    // instead of giving false.
                    sendMailValue = listValue.Select(bool.Parse).FirstOrDefault();
                }
                return sendMailValue;
            }
        }

        public bool IsFromMobile
        {
            get
            {

                bool isMobileValue = false;
                if (Request.Headers.TryGetValue("IsFromMobile", out StringValues listValue))
                {
                    // Same parsing rules as IsSendMail: only the first value counts, and a
                    // non-boolean value throws.
                    isMobileValue = listValue.Select(bool.Parse).FirstOrDefault();
                }
                return isMobileValue;
            }
        }

        public bool IsGeneralPassword
        {
            get
            {

                bool generalPasswordValue = false;
                if (Request.Headers.TryGetValue("IsGeneralPassword", out StringValues listValue))
                {
                    generalPasswordValue = listValue.Select(bool.Parse).FirstOrDefault();
                }
                return generalPasswordValue;
            }
        }

        public int ActionBy
        {
            get
            {

                int actionByValue = 0;
                if (Request.Headers.TryGetValue("actionBy", out StringValues listValue))
                {
                    // int.Parse uses the current culture: "42" gives 42, while text throws
                    // FormatException and a number outside the int range throws OverflowException.
                    actionByValue = listValue.Select(int.Parse).FirstOrDefault();
                }
                return actionByValue;
            }
        }

        public string CountryCode
        {
            get
            {
                string countryCodeValue = string.Empty;
                if (Request.Headers.TryGetValue("countryCode", out StringValues listValue))
                {
                    // Null when the header is present with no values; GetTimeZoneInfo treats null
                    // and empty alike.
                    countryCodeValue = listValue.FirstOrDefault();
                }
                return countryCodeValue;
            }
        }

        /// <summary>
        /// Any failure here, including an unknown country code, surfaces as an Exception titled Get
        /// Time Zone Info that wraps the cause.
        /// </summary>
        private TimeZoneInfo GetTimeZoneInfo()
        {
            TimeZoneInfo result = null;
            try
            {
                string strTimeZone = string.Empty;
                if (!string.IsNullOrEmpty(CountryCode))
                {
                    // Matches the territory exactly and case-sensitively and takes the first
                    // mapped Windows zone id, so a territory with several zones gets whichever
                    // entry comes first. No match makes First throw InvalidOperationException.
                    strTimeZone = TzdbDateTimeZoneSource.Default.WindowsMapping.MapZones.First(x => x.Territory == CountryCode).WindowsId;
                }
                // An empty id, which comes from a missing header, falls back to the server's local
                // zone, not UTC.
                result = string.IsNullOrEmpty(strTimeZone) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(strTimeZone);
            }
            catch (Exception ex)
            {
                throw new Exception("Get Time Zone Info", ex);
            }

            return result;
        }

        /// <summary>
        /// ConvertTime honours the value's Kind: a Utc value such as DateTime.UtcNow is shifted
        /// from UTC, while Local and Unspecified values are taken as server local time.
        /// </summary>
        protected DateTime GetClientDateTime(DateTime dateTime) 
        {
            TimeZoneInfo timeZoneInfo = GetTimeZoneInfo();
            DateTime result = TimeZoneInfo.ConvertTime(dateTime, timeZoneInfo);
            return result;
        }

        public string IPAddress
        {
            get
            {
                string iPAddressValue = "";
                if (Request.Headers.TryGetValue("ipAddress", out StringValues listValue))
                {
                    // Returned as sent, with no format check.
                    iPAddressValue = listValue.FirstOrDefault();
                }
                return iPAddressValue;

            }
        }

        public string WinUserName
        {
            get
            {
                string winUserNameValue = "";
                if (Request.Headers.TryGetValue("winUserName", out StringValues listValue))
                {
                    winUserNameValue = listValue.FirstOrDefault();
                }
                return winUserNameValue;
            }
        }

        public int MenuCode
        {
            get
            {

                int menuCodeSessionNameValue = 0;
                // The header name differs from the property name; the first value is parsed with
                // the same failure rules as ActionBy.
                if (Request.Headers.TryGetValue("_menuCodeSessionName", out StringValues listValue))
                {
                    menuCodeSessionNameValue = listValue.Select(int.Parse).FirstOrDefault();
                }
                return menuCodeSessionNameValue;
            }
        }

        public bool IsAuditingDataEnabled
        {
            get
            {

                bool auditingDataEnabledValue = false;
                // The header name drops the Is prefix; parsing follows IsSendMail.
                if (Request.Headers.TryGetValue("AuditingDataEnabled", out StringValues listValue))
                {
                    auditingDataEnabledValue = listValue.Select(bool.Parse).FirstOrDefault();
                }
                return auditingDataEnabledValue;

            }
        }

        /// <summary>
        /// Status and title depend on the exception's runtime type; branchId is only passed on to
        /// the logging record.
        /// </summary>
        protected async Task<ObjectResult> GetProblem(Exception ex, int? branchId = null) {
            ProblemDetails problemDetails = null;
            // Matching uses the exact full type name, so subclasses of the listed types fall
            // through to default and are logged as 500s.
            switch (ex.GetType().ToString())
            {
                // Both Entity Framework update exceptions map to 409 Conflict without logging.
                case "System.Data.Entity.Infrastructure.DbUpdateException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.Conflict, "");
                    break;
                case "Microsoft.EntityFrameworkCore.DbUpdateException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.Conflict, "");
                    break;
                case "DALTATO.Exceptions.ConflictException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.Conflict, "");
                    break;
                case "DALTATO.Exceptions.DependencyException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.PreconditionFailed, "");
                    break;
                case "DALTATO.Exceptions.ModelNotValidException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.BadRequest, "");
                    break;
                case "DALTATO.Exceptions.NotExistException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.NotFound, "");
                    break;
                case "DALTATO.Exceptions.NotModifiedException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.Conflict, "");
                    break;
                case "DALTATO.Exceptions.ServerErrorException":
                    // Only this case and default call the logging service. A non-empty logged
                    // message replaces ex.Message as the title; otherwise FillProblemDetails falls
                    // back to ex.Message.
                    string serverMsg = await LogException(ex, branchId);
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.ExpectationFailed, serverMsg);
                    break;
                case "DALTATO.Exceptions.UnAuthorizedException":
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.Unauthorized, "");
                    break;
                case "DALTATO.Exceptions.CustomException":
                    // Same 500 status as default, but nothing is logged and the exception's own
                    // message is the title.
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.InternalServerError, "");
                    break;
                default:
                    string exMsg = await LogException(ex, branchId);
                    // Example: an unmapped exception with message Boom gets status 500 and, if
                    // logging returns id X, the title Boom - X.
                    problemDetails = FillProblemDetails(ex, HttpStatusCode.InternalServerError, exMsg);
                    break;
            }
            ObjectResult result = new ObjectResult(problemDetails);
            // Restricts output formatting to the problem+json media type.
            result.ContentTypes.Add("application/problem+json");
            result.StatusCode = problemDetails.Status;
            return result;
        }

        /// <summary>
        /// Title is msg when it is non-empty and the exception message otherwise; Detail, Type and
        /// Instance stay unset.
        /// </summary>
        private static ProblemDetails FillProblemDetails(Exception ex, HttpStatusCode httpStatusCode, string msg = "") 
        {
            ProblemDetails result = new ProblemDetails 
            {
                Status = (int)httpStatusCode,
                Title = string.IsNullOrEmpty(msg) ? ex.Message : msg,
            };

            return result;
        }

        private async Task<string> LogException(Exception ex, int? branchId = null)
        {
            // Without a configured URL nothing is posted, and the empty result makes the caller
            // use ex.Message.
            var url = _configuration.GetSection("ExceptionsLoggingData:URL").Value;
            var endPoint = _configuration.GetSection("ExceptionsLoggingData:EndPoint").Value;
            var exMessage = string.Empty;

            if (string.IsNullOrEmpty(url))
                return exMessage;

            ExceptionsLoggingDto jsonServerException = ExceptionsLoggingDto.CreateFactory(ex, branchId);

            // An exception thrown by the post propagates out of GetProblem.
            var jsonServerResponse = await _integrationManager.Post<ExceptionsLoggingDto, ExceptionsLoggingDto>(url, endPoint, jsonServerException, false);

            // A failed response leaves the message empty, so the caller falls back to ex.Message.
            if (jsonServerResponse.IsSucceded)
                exMessage = String.Format("{0} - {1}", ex.Message, jsonServerResponse.Response.Id);

            return exMessage;
        }

        /// <summary>
        /// Thin wrapper that gives derived controllers a 200 result alongside GetProblem.
        /// </summary>
        protected OkObjectResult GetOk(object value)
        {
            return Ok(value);
        }
    }
}
