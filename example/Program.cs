using System;
using System.IO;
using Example;

// The game's part: one command a line on standard input (see README.md).
using var host = new GameHost(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "GameData"));
string line;
while ((line = Console.ReadLine()) != null)
{
    try { host.Run(line); }
    catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
}
