using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CLSCLientLibrary;
using CLSCLientLibrary.Crypto;
using CLSCLientLibrary.Interface;
using LoggingService;
using Xunit;

// The proxy setting is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CLSClientLibrary.Tests
{
    /// <summary>Starts the stand-in on a free loopback port and writes settings files.</summary>
    public abstract class Harness : IAsyncLifetime
    {
        protected const string Token = "<TERN_TOKEN>";
        protected LoggingServiceStandIn StandIn;
        /// <summary>http://HOST:PORT of the stand-in, HOST under an accepted domain.</summary>
        protected string Service;

        protected async Task StartStandIn(params string[] args)
        {
            // The `--urls` option with port 0 comes first, so the bound port is chosen by the OS;
            // extra arguments such as `--header NAME --value VALUE` follow.
            StandIn = new LoggingServiceStandIn(new[] { "--urls", "http://127.0.0.1:0" }.Concat(args).ToArray());
            Uri address = await StandIn.StartAsync();
            WebRequest.DefaultWebProxy = new WebProxy(address);
            Service = "http://logging.standin.intuit.com:" + address.Port;
        }

        /// <summary>A default/default context pointing at the stand-in's /logs.</summary>
        protected string ServiceContexts => "<Contexts>" + Context("default", "default", Service + "/logs") + "</Contexts>";

        protected static ICloudLoggingService Create(string settingsBody, ICLSLogger logger = null)
        {
            return CloudLoggerServiceFactory.GetLoggingService(Token, AppName.Qbdt, CLSCLientLibrary.AppContext.Support, Settings(settingsBody), logger);
        }

        /// <summary>Runs an async log call, waits for its callback and counts the callback's calls.</summary>
        protected static async Task<(CLSResponse Response, int Calls)> Callback(Action<Action<CLSResponse>> log)
        {
            int calls = 0;
            var done = new TaskCompletionSource<CLSResponse>();
            // TrySetResult ignores later calls instead of throwing, while the counter still
            // records them.
            log(r => { Interlocked.Increment(ref calls); done.TrySetResult(r); });
            // If no callback arrives within 30 seconds, WaitAsync throws TimeoutException and
            // fails the test.
            var response = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // The pause gives any duplicate callback time to arrive before calls is read.
            await Task.Delay(300);
            return (response, calls);
        }

        protected static string Context(string appname, string appcontext, string url)
        {
            return $"<Context><Appname>{appname}</Appname><Appcontext>{appcontext}</Appcontext><LoggingServiceUrl>{url}</LoggingServiceUrl></Context>";
        }

        protected static string Encrypt(string value)
        {
            return Convert.ToBase64String(new CryptUtil().EncryptData(Encoding.UTF8.GetBytes(value)));
        }

        protected static string Settings(string body)
        {
            // A fresh GUID name keeps each settings file separate.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<Configuration>" + body + "</Configuration>");
            return path;
        }

        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            // StandIn stays null when a test never called StartStandIn.
            if (StandIn != null) await StandIn.App.DisposeAsync();
        }
    }
}
