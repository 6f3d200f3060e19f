// Stand-in for the remote cloud logging service and the API gateway in front of it, which can't
// be had here. A small Kestrel app on 127.0.0.1 that the library reaches through the proxy
// setting: it reads each form-encoded record, accepts it when it carries the basic fields and
// answers with the success phrase, or names the missing field. Started with `--header NAME
// --value VALUE` it acts as the gateway and answers 401 to a request without that header.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace LoggingService
{
    public record ReceivedRecord(string Host, string Path, IDictionary<string, string> Fields);

    public class LoggingServiceStandIn
    {
        private static readonly string[] RequiredFields = { "appname", "appcontext", "messagetype", "token", "tid" };

        public WebApplication App { get; }

        /// <summary>Every request that reached the stand-in, refused ones included.</summary>
        public ConcurrentQueue<ReceivedRecord> Received { get; } = new ConcurrentQueue<ReceivedRecord>();

        public LoggingServiceStandIn(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Keeps standard output to the startup lines and one line per record.
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            App = builder.Build();
            string header = App.Configuration["header"], value = App.Configuration["value"];
            App.MapPost("/{**path}", (Func<HttpContext, Task<IResult>>)(async context =>
            {
                var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
                var fields = form == null ? new Dictionary<string, string>() : form.ToDictionary(f => f.Key, f => f.Value.ToString());
                var record = new ReceivedRecord(context.Request.Host.Value, context.Request.Path.Value, fields);
                Received.Enqueue(record);
                Console.WriteLine("POST {0}{1} {2}", record.Host, record.Path, string.Join(" ", fields.Select(f => f.Key + "=" + f.Value)));

                if (header != null && context.Request.Headers[header] != value)
                {
                    return Results.Unauthorized();
                }
                var missing = RequiredFields.FirstOrDefault(f => !fields.ContainsKey(f));
                return missing == null ? Results.Text("Status tracking succeeded") : Results.BadRequest("Missing field: " + missing);
            }));
        }

        /// <summary>Starts listening on the --urls given (port 0 picks a free port); returns the bound address.</summary>
        public async Task<Uri> StartAsync()
        {
            await App.StartAsync();
            return new Uri(App.Urls.First());
        }
    }
}
