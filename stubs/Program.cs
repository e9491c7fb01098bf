// Stand-in for the two outside servers of the library's users, on 127.0.0.1:5100:
// the exceptions-logging server (POST /ExceptionsLogging: gives the posted ExceptionsLoggingDto a new Id,
// prints it and answers it back) and the sign-in service (GET /token: a bearer token signed HS256 with
// DataConstants.TokenKeyBytes, valid for an hour).
using System.IdentityModel.Tokens.Jwt;
using DALTATO.ApiCoreBase;
using Microsoft.IdentityModel.Tokens;

var app = WebApplication.Create(args);
app.MapPost("/ExceptionsLogging", (ExceptionsLoggingDto exception) =>
{
    exception.Id = Guid.NewGuid();
    Console.WriteLine($"Logged exception {exception.Id}: {exception.ExceptionMessage}");
    return exception;
});
app.MapGet("/token", () => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
    expires: DateTime.UtcNow.AddHours(1),
    signingCredentials: new SigningCredentials(new SymmetricSecurityKey(DataConstants.TokenKeyBytes), SecurityAlgorithms.HmacSha256))));
app.Run("http://127.0.0.1:5100");
