// Stands in for the web form service the app posts its feedback to (GoogleFormsHelper): a form POST
// (application/x-www-form-urlencoded) to /forms/d/{formId}/formResponse is recorded with all its
// fields, printed as a `[form]` line and appended as one JSON line to the file of the `--forms`
// setting (default forms.txt beside the outbox).
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CardsServer
{
    public static class ApiForms
    {
        public static void Map(WebApplication app, Store store)
        {
            var path = app.Configuration["forms"] ?? Path.Combine(Path.GetDirectoryName(store.OutboxPath), "forms.txt");
            app.MapPost("/forms/d/{formId}/formResponse", async (HttpContext ctx, string formId) =>
            {
                if (!ctx.Request.HasFormContentType)
                    return Api.Error(ctx, 400, "InvalidData", "A form post is expected");
                var form = await ctx.Request.ReadFormAsync();
                var fields = form.ToDictionary(f => f.Key, f => f.Value.ToString());
                Console.WriteLine($"[form] {formId} " + string.Join(" ", fields.Select(f => $"{f.Key}={f.Value.Replace("\n", "\\n")}")));
                lock (store.Sync)
                    File.AppendAllText(path, JsonSerializer.Serialize(new { form = formId, fields, received = DateTime.UtcNow }) + Environment.NewLine);
                return Results.Text("Your response has been recorded.");
            });
        }
    }
}
