// Stands in for the app's backend, which can't be had here: the REST API under /api that the app calls
// through Refit (IServiceRefitApi), the sign-in service's pages under /ExternalAuthentication, LinkedIn's
// recommendedJobs and basicJobApplications calls, and the files the API lists. Bound to 127.0.0.1
// (--urls http://127.0.0.1:5080 by default); state in memory; content from data.json beside the program
// (--data <path> to use another file, --user <login> to sign in another user of that file by default,
// --user cancel for a user who cancels on the sign-in page, --user none for a sign-in page left waiting).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ValdaRen.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                options.SerializerOptions.PropertyNamingPolicy = null;
                options.SerializerOptions.DictionaryKeyPolicy = null;
            });

            var dataPath = builder.Configuration["data"] ?? System.IO.Path.Combine(AppContext.BaseDirectory, "data.json");
            var backend = new Backend(DataFile.Load(dataPath), builder.Configuration["user"]);

            var app = builder.Build();
            // Refit escapes the '/' inside a route parameter ("v1%2FCourses"); Kestrel leaves %2F escaped.
            // A BaseURL ending in '/' gives "//api/…": repeated slashes are one. The path as sent is kept
            // for the sign-in redirect.
            app.Use((context, next) =>
            {
                var path = context.Request.Path.Value;
                if (path != null)
                {
                    context.Items[Backend.PathAsSent] = path;
                    context.Request.Path = new PathString(Regex.Replace(Regex.Replace(path, "%(25)?2F", "/", RegexOptions.IgnoreCase), "/{2,}", "/"));
                }
                return next(context);
            });
            app.UseRouting();
            backend.Map(app);
            app.Run();
        }
    }
}
