// Stand-in for the taxi company's backend and the places web API (the real ones cannot be had here):
// builds and starts the ASP.NET Core app on the base address the app uses (GARTAVAN_API_PATH).
// `dotnet run --project stubs/TaxiServer` starts it through Program.Main; a test starts it in its own
// process with TaxiServerHost.StartAsync and reads the server's state through State.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using TaxiServer.Wire;

namespace TaxiServer
{
    /// <summary>
    /// A running stand-in server.
    /// </summary>
    public sealed class TaxiServerHost : IAsyncDisposable
    {
        /// <summary>
        /// Base address used when GARTAVAN_API_PATH is not set; the app has the same default.
        /// </summary>
        public const string DefaultApiPath = "http://127.0.0.1:5080/";

        private TaxiServerHost(WebApplication app, ServerState state, string baseAddress)
        {
            this.App = app;
            this.State = state;
            this.BaseAddress = baseAddress;
        }

        public WebApplication App { get; }

        /// <summary>
        /// The server's users, orders and cards; a test reads the PIN "sent by SMS" with State.LastPin(phoneNumber).
        /// </summary>
        public ServerState State { get; }

        /// <summary>
        /// The address the server answers on, ending with a slash (with the real port when port 0 was asked for).
        /// </summary>
        public string BaseAddress { get; }

        /// <summary>
        /// Builds and starts the server in this process on <paramref name="baseAddress"/> (e.g.
        /// "http://127.0.0.1:5080/", or port 0 for any free port). Only <paramref name="settings"/> are
        /// read as configuration (keys as in appsettings.json, e.g. "TaxiServer:AskTermsOfService"),
        /// so a test does not depend on the machine's environment.
        /// </summary>
        public static async Task<TaxiServerHost> StartAsync(string baseAddress, IDictionary<string, string> settings = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(TaxiServerHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Configuration.Sources.Clear();
            builder.Configuration.AddInMemoryCollection(settings ?? new Dictionary<string, string>());
            builder.Logging.ClearProviders();

            var app = Build(builder, baseAddress, out var state);
            await app.StartAsync();

            var bound = new Uri(app.Urls.First());
            var requested = new Uri(WithSlash(baseAddress));
            var actual = new UriBuilder(requested) { Port = bound.Port }.Uri.AbsoluteUri;
            return new TaxiServerHost(app, state, actual);
        }

        public Task StopAsync()
        {
            return this.App.StopAsync();
        }

        public ValueTask DisposeAsync()
        {
            return this.App.DisposeAsync();
        }

        /// <summary>
        /// Adds the routes and the signature check to the app, listening on the scheme, host and port
        /// of <paramref name="baseAddress"/>; a path in it becomes the path base.
        /// </summary>
        internal static WebApplication Build(WebApplicationBuilder builder, string baseAddress, out ServerState state)
        {
            var uri = new Uri(WithSlash(baseAddress));
            var app = builder.Build();
            app.Urls.Clear();
            app.Urls.Add($"{uri.Scheme}://{uri.Host}:{uri.Port}");

            state = new ServerState(app.Configuration);
            if (uri.AbsolutePath != "/")
            {
                app.UsePathBase(uri.AbsolutePath.TrimEnd('/'));
            }
            app.Use(SignatureCheck.Middleware(state));
            app.UseRouting();

            UsersApi.Map(app, state);
            OrdersApi.Map(app, state);
            PaymentInstrumentsApi.Map(app, state);
            PlacesApi.Map(app, state);
            return app;
        }

        private static string WithSlash(string address)
        {
            return address.EndsWith("/") ? address : address + "/";
        }
    }

    /// <summary>
    /// JSON as the app's Newtonsoft.Json writes and reads it: PascalCase names (read
    /// case-insensitively), enums as numbers.
    /// </summary>
    internal static class Json
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            DictionaryKeyPolicy = null,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>
        /// The request body as T, or null when it is empty or not JSON of that shape.
        /// </summary>
        public static async Task<T> ReadAsync<T>(HttpRequest request) where T : class
        {
            try
            {
                return await JsonSerializer.DeserializeAsync<T>(request.Body, Options);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static IResult Ok(object value)
        {
            return Results.Json(value, Options);
        }

        /// <summary>
        /// A refusal: the app reads the body of any non-2xx answer as an ErrorModel.
        /// </summary>
        public static IResult Error(int statusCode, ErrorType errorType, string description)
        {
            return Results.Json(new ErrorModel { ErrorType = errorType, Description = description, Message = description }, Options, statusCode: statusCode);
        }

        /// <summary>
        /// The base address the app used for this request (scheme, host and path base), ending with a slash.
        /// </summary>
        public static string BaseOf(HttpRequest request)
        {
            return $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }
}
