// Stands in for the app's server (https://portal.example/umbraco/api/), which can't be had here:
// HTTPS on 127.0.0.1 that requires the test client certificate, and the routing to Api.cs.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Newtonsoft.Json;

namespace VellaZo.PhoneBook.Server;

public sealed class ServerHost
{
    public const string TokenHeader = "X-MNET-DeviceAuthToken";
    static readonly string BaseDir = Path.GetDirectoryName(typeof(ServerHost).Assembly.Location);

    readonly WebApplication app;
    readonly string dataFile;
    readonly object gate = new();
    Store store;

    /// <summary>e.g. https://127.0.0.1:PORT/umbraco/api/ (what VELLAZO_API_ROOT is set to).</summary>
    public string ApiRoot { get; }
    /// <summary>Mail sent through Email/SendEmail, oldest first.</summary>
    public List<SentMail> Outbox { get; } = new();
    /// <summary>Devices registered through Device/RegisterDevice.</summary>
    public List<RegisteredDevice> Devices { get; } = new();

    /// <summary>Starts on 127.0.0.1:port (0 picks a free port), seeded from dataFile (default: seed.json beside the binary).</summary>
    public static ServerHost Start(int port = 0, string dataFile = null) =>
        new(port, dataFile ?? Path.Combine(BaseDir, "seed.json"));

    ServerHost(int port, string dataFile)
    {
        this.dataFile = Path.GetFullPath(dataFile);
        Reset();
        var clientThumbprint = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(BaseDir, "test-client.cer")).Thumbprint;

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = BaseDir, Args = Array.Empty<string>() });
        builder.Logging.ClearProviders();
        // No console lifetime: an in-process host must not take over its host process's Ctrl+C / SIGTERM.
        builder.Services.AddSingleton<IHostLifetime, PlainLifetime>();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(new HttpsConnectionAdapterOptions
        {
            ServerCertificate = MakeServerCertificate(),
            ClientCertificateMode = ClientCertificateMode.RequireCertificate,
            // Only the app's test client certificate is let in (it is self-signed, so no chain to check).
            ClientCertificateValidation = (cert, chain, errors) => cert.Thumbprint == clientThumbprint,
        })));
        app = builder.Build();
        app.Map("/umbraco/api/{controller}/{action}", Handle);
        app.StartAsync().GetAwaiter().GetResult();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        ApiRoot = address.TrimEnd('/') + "/umbraco/api/";
    }

    /// <summary>Reseeds all state (users, PINs, locks, favourites, reads, tokens, outbox) from the data file.</summary>
    public void Reset()
    {
        lock (gate)
        {
            store = Store.Load(dataFile);
            Outbox.Clear();
            Devices.Clear();
        }
    }

    /// <summary>Turns a seeded user's active flag on or off (an account disabled after sign-in).</summary>
    public void SetUserActive(string email, bool active)
    {
        lock (gate) store.FindUser(email).Active = active;
    }

    public void Stop()
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    async Task<IResult> Handle(HttpContext ctx, string controller, string action)
    {
        if (!Api.Routes.TryGetValue(controller + "/" + action, out var route)) return Results.NotFound();
        if (!string.Equals(ctx.Request.Method, route.Method, StringComparison.OrdinalIgnoreCase)) return Results.StatusCode(405);
        var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        ApiReply reply;
        var status = 200;
        lock (gate)
        {
            var token = ctx.Request.Headers[TokenHeader].FirstOrDefault();
            var user = token != null ? store.Tokens.GetValueOrDefault(token) : null;
            if (route.NeedsUser && user == null)
            {
                status = 401;
                reply = Api.Fail("Not signed in: missing or unknown device token.");
            }
            else
            {
                try { reply = route.Handle(new Call(ctx.Request.Query, body, user, store, this)); }
                catch (Exception e) when (e is ArgumentException or FormatException or JsonException) { reply = Api.Fail(e.Message); }
            }
        }
        return Results.Text(JsonConvert.SerializeObject(reply, Api.Json), "application/json", statusCode: status);
    }

    sealed class PlainLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    static X509Certificate2 MakeServerCertificate()
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("localhost");
        req.CertificateExtensions.Add(san.Build());
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
    }
}
