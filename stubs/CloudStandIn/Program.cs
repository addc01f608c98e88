// Stand-in for the cloud backend, run alone: dotnet run --project stubs/CloudStandIn -- --urls http://127.0.0.1:18444
await CloudStandIn.StandIn.Build(args).RunAsync();
