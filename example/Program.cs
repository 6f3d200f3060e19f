// Example caller: dotnet run --project example -- SETTINGS_FILE [TOKEN]
using System;
using System.Collections.Generic;
using System.Threading;
using CLSCLientLibrary;
using CLSCLientLibrary.Interface;

/// <summary>
/// Prints each library message to the console, then passes the same call to Successor if one is
/// set, so several loggers can be chained behind this one.
/// </summary>
class ConsoleLogger : ICLSLogger
{
    public ICLSLogger Successor { get; set; }

    public void LogMessage(MessageType type, string message, params object[] args)
    {
        // string.Format fills the message's placeholders from args here, so a placeholder index
        // with no matching argument throws FormatException.
        Console.WriteLine("[library {0}] {1}", type, string.Format(message, args));
        Successor?.LogMessage(type, message, args);
    }

    public void LogErrorMessage(string message, params object[] args)
    {
        Console.WriteLine("[library Error] {0}", string.Format(message, args));
        Successor?.LogErrorMessage(message, args);
    }

    public void LogDebugMessage(string message, params object[] args)
    {
        Console.WriteLine("[library Debug] {0}", string.Format(message, args));
        Successor?.LogDebugMessage(message, args);
    }
}

static class Program
{
    static int Main(string[] args)
    {
        // With no arguments on the command line, the settings file in the example folder and a
        // fixed token string are used instead.
        string path = args.Length > 0 ? args[0] : "example/CLSConfiguration.xml";
        string token = args.Length > 1 ? args[1] : "<TERN_TOKEN>";
        ICloudLoggingService service;
        try
        {
            // Errors while creating the service, such as an unknown token or a missing settings
            // file, end the program with exit code 1.
            service = CloudLoggerServiceFactory.GetLoggingService(token, AppName.Qbdt, CLSCLientLibrary.AppContext.Support, path, new ConsoleLogger());
        }
        catch (Exception e)
        {
            Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
            return 1;
        }
        Console.WriteLine("URL: {0}", service.CurrentCloudLoggingServiceUrl);

        var basic = new Dictionary<string, string> { { "version", "1.0" }, { "region", "us" } };
        var additional = new Dictionary<string, string> { { "step", "import" }, { "elapsedMs", "42" } };
        // LogSync returns only after the post has completed, and reports its outcome as CLSStatus
        // together with the Payload text it built.
        CLSResponse response = service.LogSync("example/sync", "Logged synchronously", MessageType.Info, basic, additional);
        Console.WriteLine("LogSync: {0} {1}", response.CLSStatus, response.Payload);

        // The event keeps Main from returning before the asynchronous log finishes, because the
        // callback sets it as its last step.
        using (var done = new ManualResetEventSlim())
        {
            service.LogAsync("example/async", "Logged asynchronously", MessageType.Info, basic,
                new Dictionary<string, string> { { "step", "export" } },
                r => { Console.WriteLine("LogAsync: {0} {1}", r.CLSStatus, r.Payload); done.Set(); });
            done.Wait();
        }
        return 0;
    }
}
