// Stand-in for the taxi company's backend and the places web API: the entry point of
// `dotnet run --project stubs/TaxiServer`. Listens on GARTAVAN_API_PATH (default
// http://127.0.0.1:5080/); the start-up flags come from appsettings.json, the environment
// (e.g. TaxiServer__AskTermsOfService=true) or the command line (--TaxiServer:AskTermsOfService=true).
using System;
using Microsoft.AspNetCore.Builder;

namespace TaxiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            var baseAddress = builder.Configuration["GARTAVAN_API_PATH"];
            if (string.IsNullOrEmpty(baseAddress))
            {
                baseAddress = TaxiServerHost.DefaultApiPath;
            }

            var app = TaxiServerHost.Build(builder, baseAddress, out var state);
            state.Log("server", $"taxi backend stand-in on {baseAddress} (places under {baseAddress.TrimEnd('/')}/places/)");
            app.Run();
        }
    }
}
