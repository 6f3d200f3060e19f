// Runs the logging service stand-in: dotnet run --project stubs/LoggingService -- --urls http://127.0.0.1:5080
await new LoggingService.LoggingServiceStandIn(args).App.RunAsync();
