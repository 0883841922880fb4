// Device stand-in for the cutting machine: starts CutterMachine on 127.0.0.1 (port 8080, or the
// first argument) and serves until the process is stopped.
using System;
using System.Threading;
using CutterStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
using var machine = new CutterMachine(port).Start();
Console.WriteLine($"Cutter machine stand-in listening on 127.0.0.1:{machine.Port}");
Thread.Sleep(Timeout.Infinite);
