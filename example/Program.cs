/*
 * Hosts an ASP.NET Core app that accepts bearer tokens signed with DataConstants.TokenKeyBytes and
 * creates one integration manager per request scope. SampleController builds on the authorized
 * base controller and returns the request-derived values the base exposes, turning any exception
 * into a problem response through GetProblem.
 */
using DALTATO.ApiCoreBase;
using DALTATO.Integration;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddScoped<IIntegrationManagerForCore, IntegrationManagerForCore>();
// Issuer and audience are not checked, so any token with a matching signature and an unexpired
// lifetime passes.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
    options.TokenValidationParameters = new TokenValidationParameters
    {
        IssuerSigningKey = new SymmetricSecurityKey(DataConstants.TokenKeyBytes),
        ValidateIssuer = false,
        ValidateAudience = false
    });

var app = builder.Build();
app.UseAuthentication();
app.MapControllers();
app.Run();

public class SampleController : DALTATOAuthorizedBaseController
{
    public SampleController(IConfiguration configuration, IIntegrationManagerForCore integrationManager) : base(configuration, integrationManager)
    {
    }

    [HttpGet]
    public async Task<ObjectResult> Get()
    {
        try
        {
            // The properties are read inside the try because ActionDate can throw for an unknown
            // country code; GetProblem then answers 500.
            return GetOk(new { ActionDate, CountryCode, ActionBy, IsSendMail, IsFromMobile, IsGeneralPassword, IPAddress, WinUserName, MenuCode, IsAuditingDataEnabled });
        }
        catch (Exception ex)
        {
            return await GetProblem(ex);
        }
    }
}
