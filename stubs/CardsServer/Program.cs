// Stands in for the card service's HTTP API. Settings (command line or
// environment): --urls, --state <file> (default data/state.json under the program's folder),
// --outbox <file> (default outbox.txt beside the state file), --contacts <seed file> (see Store.SeedContacts),
// --stickers <file> (see Store.SeedStickers).
using System;
using System.IO;
using System.Text.RegularExpressions;
using CardsServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

CardsServerApp.Create(args).Run();

namespace CardsServer
{
    public static class CardsServerApp
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var config = builder.Configuration;
            var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
            var statePath = config["state"] ?? Path.Combine(dataDir, "state.json");
            var store = new Store(statePath,
                config["outbox"] ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(statePath)), "outbox.txt"));
            if (!string.IsNullOrEmpty(config["contacts"]))
                store.SeedContacts(config["contacts"]);
            if (!string.IsNullOrEmpty(config["stickers"]))
                store.SeedStickers(config["stickers"]);
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            app.UseExceptionHandler(e => e.Run(ctx =>
                Api.Error(ctx, 500, "ServerError", "Unexpected server error").ExecuteAsync(ctx)));
            // Errors without a body (unknown route, wrong verb) get the JSON error body too.
            app.UseStatusCodePages(ctx => Api.Error(ctx.HttpContext, ctx.HttpContext.Response.StatusCode,
                ctx.HttpContext.Response.StatusCode == 404 ? "NotFound" : "InvalidData", "No such route").ExecuteAsync(ctx.HttpContext));
            // The client sends card-link binds to /cards/{id}//links/{linkId}: empty segments are dropped.
            app.Use((ctx, next) =>
            {
                ctx.Request.Path = new PathString(Regex.Replace(ctx.Request.Path.Value ?? "/", "/{2,}", "/"));
                return next(ctx);
            });
            app.UseRouting();
            Api.Map(app, store);
            ApiForms.Map(app, store);
            ApiStickers.Map(app, store);
            return app;
        }
    }
}
