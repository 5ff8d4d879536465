// Stand-in for RhinoCommon's RhinoApp: Rhino's command history is standard output here.
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
