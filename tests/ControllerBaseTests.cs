/*
 * Tests the controller base classes through Probe, which builds a controller by hand with
 * in-memory configuration and an empty HttpContext so the tests can set request headers directly.
 * Other tests start the example app in memory to check the bearer check, or run a local server
 * that records exception logs and answers with an Id.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DALTATO.Exceptions;
using DALTATO.Integration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace DALTATO.ApiCoreBase.Tests
{
    // A user's controller, called as MVC calls it, with ExceptionsLoggingData:URL set to url.
    public class Probe : DALTATOControllerBaseController
    {
        /// <summary>
        /// With url left null, GetProblem skips logging and titles the problem with the bare
        /// message. The endpoint is "log" to match the route of the logging server in the last
        /// test.
        /// </summary>
        public Probe(string url = null) : base(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            { ["ExceptionsLoggingData:URL"] = url, ["ExceptionsLoggingData:EndPoint"] = "log" }).Build(), new IntegrationManagerForCore())
        {
            // A controller made with new has no HttpContext; this one gives Request a header
            // collection the tests can write to.
            ControllerContext.HttpContext = new DefaultHttpContext();
        }

        public Task<ObjectResult> ProblemOf(Exception ex, int? branchId = null) => GetProblem(ex, branchId);
    }

    public class ControllerBaseTests
    {
        [Fact]
        public async Task Authorize_refuses_unauthenticated_and_runs_for_bearer_user()
        {
            // WebApplicationFactory starts the example app in memory. A request with no
            // Authorization header is answered 401.
            var client = new WebApplicationFactory<Program>().CreateClient();
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/Sample")).StatusCode);

            var credentials = new SigningCredentials(new SymmetricSecurityKey(DataConstants.TokenKeyBytes), SecurityAlgorithms.HmacSha256);
            // The token is signed with the key the app validates and has no issuer or audience, so
            // it passes for five minutes.
            var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(expires: DateTime.UtcNow.AddMinutes(5), signingCredentials: credentials));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Sample")).StatusCode);
        }

        [Fact]
        public void Header_values_are_read_with_defaults_when_absent()
        {
            var probe = new Probe();
            // With no headers set, the booleans read false, the numbers 0 and the strings empty.
            Assert.Equal((false, false, false, 0, "", "", "", 0, false), (probe.IsSendMail, probe.IsFromMobile, probe.IsGeneralPassword,
                probe.ActionBy, probe.CountryCode, probe.IPAddress, probe.WinUserName, probe.MenuCode, probe.IsAuditingDataEnabled));

            // Header lookup ignores case. MenuCode reads _menuCodeSessionName and
            // IsAuditingDataEnabled reads AuditingDataEnabled.
            var headers = probe.Request.Headers;
            (headers["IsSendMail"], headers["IsFromMobile"], headers["IsGeneralPassword"], headers["actionBy"], headers["countryCode"]) = ("true", "true", "true", "7", "JP");
            (headers["ipAddress"], headers["winUserName"], headers["_menuCodeSessionName"], headers["AuditingDataEnabled"]) = ("10.0.0.1", "user", "12", "true");
            // String values are parsed: "7" becomes ActionBy 7 and "12" becomes MenuCode 12.
            Assert.Equal((true, true, true, 7, "JP", "10.0.0.1", "user", 12, true), (probe.IsSendMail, probe.IsFromMobile, probe.IsGeneralPassword,
                probe.ActionBy, probe.CountryCode, probe.IPAddress, probe.WinUserName, probe.MenuCode, probe.IsAuditingDataEnabled));
        }

        [Fact]
        public void Client_time_follows_the_country_code()
        {
            var probe = new Probe();
            // With no country code, ActionDate follows the server's local clock. With JP it is UTC
            // plus 9 hours, checked within five seconds.
            Assert.Equal(DateTime.Now, probe.ActionDate, TimeSpan.FromSeconds(5));
            probe.Request.Headers["countryCode"] = "JP";
            Assert.Equal(DateTime.UtcNow.AddHours(9), probe.ActionDate, TimeSpan.FromSeconds(5));

            // An unmapped code makes the time-zone lookup fail. ActionDate then throws a plain
            // Exception with the InvalidOperationException as its inner exception.
            probe.Request.Headers["countryCode"] = "XX";
            var ex = Assert.Throws<Exception>(() => probe.ActionDate);
            Assert.Equal("Get Time Zone Info", ex.Message);
            Assert.IsType<InvalidOperationException>(ex.InnerException);
        }

        [Fact]
        public async Task GetProblem_maps_types_to_statuses_and_with_no_logging_url_titles_the_message()
        {
            // Two types share 409, and CustomException falls to 500 like an exception of any type
            // not in the mapping.
            var cases = new (Exception, int)[] { (new ConflictException("a"), 409), (new DependencyException("b"), 412), (new ModelNotValidException("c"), 400),
                (new NotExistException("d"), 404), (new NotModifiedException("e"), 409), (new ServerErrorException("f"), 417),
                (new UnAuthorizedException("g"), 401), (new CustomException("h"), 500), (new Exception("i"), 500) };
            foreach (var (ex, status) in cases)
            {
                // Each case uses a new Probe with no logging URL, so the title is just the
                // message.
                ObjectResult result = await new Probe().ProblemOf(ex);
                Assert.Equal(status, result.StatusCode);
                Assert.Equal(ex.Message, ((ProblemDetails)result.Value).Title);
                Assert.Equal("application/problem+json", Assert.Single(result.ContentTypes));
            }
            // Record.Exception yields an exception that was really thrown; the problem still
            // leaves Type, Detail and Instance unset.
            ProblemDetails thrown = (ProblemDetails)(await new Probe().ProblemOf(Record.Exception((Action)(() => throw new NotExistException("j"))))).Value;
            Assert.Equal((null, null, null), (thrown.Type, thrown.Detail, thrown.Instance));
        }

        [Fact]
        public async Task Unexpected_exceptions_are_logged_and_titled_with_the_answered_id()
        {
            var arrived = new List<ExceptionsLoggingDto>();
            var server = WebApplication.Create();
            // Port 0 lets the system pick a free port, and Urls.First() then reads the bound
            // address.
            server.Urls.Add("http://127.0.0.1:0");
            // Records each posted DTO and answers with a new Id, which GetProblem should append to
            // the title.
            server.MapPost("/log", (ExceptionsLoggingDto exception) => { arrived.Add(exception); exception.Id = Guid.NewGuid(); return exception; });
            await server.StartAsync();
            try
            {
                // A mapped type (417) and an unmapped one (500) are both logged.
                foreach (var (ex, status) in new (Exception, int)[] { (new ServerErrorException("down"), 417), (new InvalidOperationException("broken"), 500) })
                {
                    ObjectResult result = await new Probe(server.Urls.First()).ProblemOf(ex, 3);
                    Assert.Equal(status, result.StatusCode);
                    // The logged message only has to contain ex.Message.
                    Assert.Contains(ex.Message, arrived.Last().ExceptionMessage);
                    Assert.Equal(3, arrived.Last().BranchId);
                    // For "down" and a returned Id g, the title reads "down - g".
                    Assert.Equal($"{ex.Message} - {arrived.Last().Id}", ((ProblemDetails)result.Value).Title);
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                await server.StopAsync();
            }
        }
    }
}
