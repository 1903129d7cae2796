// Stand-in for the BradaRa servers (update/media, forecast, support upload): starts the local server of StandInServer.
// Usage: dotnet run --project stubs/BradaRa.Stubs [prefix] [data folder]
//        (defaults: http://127.0.0.1:5180/, the folder BradaRa.Stubs in the temporary folder)

using BradaRa.Stubs;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5180/";
string folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "BradaRa.Stubs"));

StandInServer server = new StandInServer(folder);
server.Start(prefix);
Console.WriteLine($"BradaRa stand-in listening on {prefix}");
Console.WriteLine($"Files served from {folder}");
Console.WriteLine($"Support uploads stored in {server.SupportFolder}");
Console.WriteLine("Press Ctrl+C to stop.");

using ManualResetEventSlim stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
server.Stop();
return 0;
