// Stand-in for the Rhino program's part in a plug-in's life: it loads the assembly, creates its PlugIn
// class and each Command class, and runs a command by its name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino.Runtime
{
    public class PlugInHost
    {
        // Rhino's command line ignores case.
        private readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public PlugInHost(string assemblyPath)
        {
            Type[] types = Assembly.LoadFrom(assemblyPath).GetTypes().Where(t => !t.IsAbstract).ToArray();
            // The plug-in is created before its commands, so they can rely on it.
            foreach (Type type in types.Where(t => typeof(PlugIn).IsAssignableFrom(t)))
            {
                Activator.CreateInstance(type);
            }
            foreach (Type type in types.Where(t => typeof(Command).IsAssignableFrom(t)))
            {
                var command = (Command)Activator.CreateInstance(type);
                commands[command.EnglishName] = command;
            }
        }

        public IEnumerable<string> CommandNames
        {
            get { return commands.Keys; }
        }

        /// <summary>
        /// Returns null when no command has that name.
        /// </summary>
        public Result? Run(string name, RhinoDoc doc)
        {
            Command command;
            if (!commands.TryGetValue(name, out command))
            {
                return null;
            }
            return command.Run(doc);
        }
    }
}
