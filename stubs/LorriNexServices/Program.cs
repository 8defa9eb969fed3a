// STAND-IN: not the LorriNex account service nor its remote signing service (DSS), which can't be
// had here. It serves, on the address given with --urls (127.0.0.1), only the calls that
// LorriNex.Core makes:
//   dotnet run --project stubs/LorriNexServices -- --urls http://127.0.0.1:5080
//       [--SigningSettings settings.json]
// Sign-in takes any non-empty email and password. The licence call always answers that the
// account holds no product. The signing settings are the JSON file given (signingType and
// settingsList), else SigningType None with an empty list.
using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

StandIn.Build(args).Run();

public static class StandIn
{
    public record Credentials(string Email, string Password);

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateSlimBuilder(args).Build();
        var settingsFile = app.Configuration["SigningSettings"];
        var accountTokens = new ConcurrentDictionary<string, string>();
        bool SignedIn(HttpRequest request) => accountTokens.ContainsKey(request.Headers.Authorization.ToString().Replace("Bearer ", ""));

        app.MapPost("/account/login", (Credentials credentials) =>
        {
            if (string.IsNullOrEmpty(credentials.Email) || string.IsNullOrEmpty(credentials.Password)) return Results.Unauthorized();
            var token = Guid.NewGuid().ToString("N");
            accountTokens[token] = credentials.Email;
            return Results.Json(new { email = credentials.Email, token });
        });
        app.MapGet("/account/products", (HttpRequest request) =>
            SignedIn(request) ? Results.Json(Array.Empty<string>()) : Results.Unauthorized());
        app.MapGet("/account/signing-settings", (HttpRequest request) =>
            !SignedIn(request) ? Results.Unauthorized()
            : Results.Text(settingsFile == null ? "{\"signingType\": \"None\", \"settingsList\": []}" : File.ReadAllText(settingsFile), "application/json"));
        return app;
    }
}
