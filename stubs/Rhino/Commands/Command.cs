// Stand-in for RhinoCommon's Command, with the Result and RunMode that its RunCommand uses.
namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Failure
    }

    public enum RunMode
    {
        Interactive
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        // The host runs a command through this when its name is typed, as Rhino does.
        internal Result Run(RhinoDoc doc)
        {
            return RunCommand(doc, RunMode.Interactive);
        }
    }
}
