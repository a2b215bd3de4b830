using System;
using System.IO;
using Rhino;

// Rhino's command line: one command a line, until input ends; then Rhino exits.
RhinoHost.Load(Path.Combine(AppContext.BaseDirectory, "HotReloadDemo2.dll"));
string line;
while ((line = Console.ReadLine()) != null)
{
    RhinoApp.RunScript(line, true);
}
RhinoHost.Exit();
