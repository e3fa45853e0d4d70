// Does the platform's part of a start: creates the connection options, connects them through the
// platform stand-in's Connection (which creates NimbleMain and calls Connect) and waits until the
// status settles. The Connection prints each status and log line.
using System;
using System.Threading;
using CynoLin.ConnectObjects;
using VeltaLia.Cbi;

var settled = new ManualResetEventSlim();
var connection = new Connection(new NimbleStreamNtOptions());
connection.StatusChanged += (status, error, message) =>
{
    if (status != ConnectionStatus.Connecting)
    {
        settled.Set();
    }
};
connection.Connect();
settled.Wait(TimeSpan.FromSeconds(30));
Console.WriteLine($"Final status: {connection.Status} {connection.StatusMessage}");
