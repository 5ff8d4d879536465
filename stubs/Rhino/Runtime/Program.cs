// Stand-in for the Rhino program: loads the plug-in named on its command line, opens one document with
// one 800x600 view, then runs each command name read from standard input, one a line.
using System;
using Rhino.Commands;
using Rhino.Display;

namespace Rhino.Runtime
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: mono Rhino.exe <plug-in assembly>");
                return 2;
            }
            var host = new PlugInHost(args[0]);
            var doc = new RhinoDoc(new RhinoView(800, 600));
            RhinoApp.WriteLine("Commands: " + string.Join(", ", host.CommandNames));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string name = line.Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                Result? result = host.Run(name, doc);
                RhinoApp.WriteLine(result.HasValue ? result.Value.ToString() : "Unknown command: " + name);
            }
            return 0;
        }
    }
}
