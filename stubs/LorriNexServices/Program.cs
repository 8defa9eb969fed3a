// STAND-IN: not the LorriNex account service nor its remote signing service (DSS), which can't be
// had here. It serves, on the address given with --urls (127.0.0.1), only the calls that
// LorriNex.Core makes:
//   dotnet run --project stubs/LorriNexServices -- --urls http://127.0.0.1:5080
//       [--SigningSettings settings.json] [--DssApiKey KEY --DssApiSecret SECRET]
// Sign-in takes any non-empty email and password. The licence call always answers that the
// account holds no product. The signing settings are the JSON file given (signingType and
// settingsList), else SigningType None with an empty list. The signing service takes only the API
// key and secret it was started with; at start it makes its own issuing certificate, issues
// certificates for the common name and unit asked for, and signs digests with their keys. It serves
// plain HTTP, so the client certificate that PdfDssSigner presents is not asked for.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

StandIn.Build(args).Run();

public static class StandIn
{
    public record Credentials(string Email, string Password);
    public record DssCredentials(string ApiKey, string ApiSecret);
    public record CertificateRequestBody(string CommonName, string OrganisationUnit);
    public record SignRequest(string Certificate, string Digest);

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateSlimBuilder(args).Build();
        var settingsFile = app.Configuration["SigningSettings"];
        var accountTokens = new ConcurrentDictionary<string, string>();
        string Token(HttpRequest request) => request.Headers.Authorization.ToString().Replace("Bearer ", "");
        bool SignedIn(HttpRequest request) => accountTokens.ContainsKey(Token(request));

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

        var dssTokens = new ConcurrentDictionary<string, bool>();
        var issuedKeys = new ConcurrentDictionary<string, RSA>();
        bool DssSignedIn(HttpRequest request) => dssTokens.ContainsKey(Token(request));
        var issuerKey = RSA.Create(2048);
        var issuerRequest = new CertificateRequest("CN=LorriNex DSS Stand-in CA", issuerKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        issuerRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        var issuer = issuerRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

        app.MapPost("/dss/login", (DssCredentials credentials) =>
        {
            if (app.Configuration["DssApiKey"] is not { Length: > 0 } key || credentials.ApiKey != key
                || credentials.ApiSecret != app.Configuration["DssApiSecret"]) return Results.Unauthorized();
            var token = Guid.NewGuid().ToString("N");
            dssTokens[token] = true;
            return Results.Json(new { token });
        });
        app.MapPost("/dss/certificate", (HttpRequest request, CertificateRequestBody body) =>
        {
            if (!DssSignedIn(request)) return Results.Unauthorized();
            var subject = new X500DistinguishedNameBuilder();
            subject.AddCommonName(body.CommonName);
            if (!string.IsNullOrEmpty(body.OrganisationUnit)) subject.AddOrganizationalUnitName(body.OrganisationUnit);
            var key = RSA.Create(2048);
            var serial = RandomNumberGenerator.GetBytes(12);
            serial[0] &= 0x7F;
            var certificate = new CertificateRequest(subject.Build(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .Create(issuer, DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now.AddDays(30), serial);
            var encoded = Convert.ToBase64String(certificate.RawData);
            issuedKeys[encoded] = key;
            return Results.Json(new[] { encoded, Convert.ToBase64String(issuer.RawData) });
        });
        app.MapPost("/dss/sign", (HttpRequest request, SignRequest body) =>
            !DssSignedIn(request) || !issuedKeys.TryGetValue(body.Certificate, out var key) ? Results.Unauthorized()
            : Results.Json(new { signature = Convert.ToBase64String(key.SignHash(Convert.FromBase64String(body.Digest), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) }));
        return app;
    }
}
