// Stands in for the OneDrive archive behind Microsoft Graph: serves the folder given as first
// argument on 127.0.0.1 at the port given as second argument (or a free one) until Ctrl+C.
using GraphServer;

var server = new DriveItemServer(args.Length > 0 ? args[0] : ".", args.Length > 1 ? int.Parse(args[1]) : 0);
server.Start();
Console.WriteLine($"Serving {Path.GetFullPath(args.Length > 0 ? args[0] : ".")} (SW/, HW/) at {server.BaseUrl}; set Access.GraphBaseUrl to this URL.");

var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
stopped.Wait();
server.Stop();
