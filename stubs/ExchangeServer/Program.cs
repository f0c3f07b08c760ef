// Stands in for the Exchange web service: serves the given events file until killed.
using Microsoft.Extensions.Hosting;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: ExchangeServer <events.json> <username> <password> [port]");
    return 1;
}

var app = ExchangeStandIn.Start(args[0], args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 0);
Console.WriteLine(ExchangeStandIn.EndpointAddress(app));
app.WaitForShutdown();
return 0;
