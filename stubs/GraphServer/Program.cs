// Stands in for Microsoft Graph's calendar endpoints: serves the given events file until killed.
using Microsoft.Extensions.Hosting;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: GraphServer <events.json> <token> [mailbox time zone] [port]");
    return 1;
}

var app = GraphStandIn.Start(args[0], args[1], args.Length > 2 ? args[2] : "UTC", args.Length > 3 ? int.Parse(args[3]) : 0);
Console.WriteLine(GraphStandIn.BaseAddress(app));
app.WaitForShutdown();
return 0;
