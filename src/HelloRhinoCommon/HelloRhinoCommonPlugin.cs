using Rhino;
using Rhino.PlugIns;

namespace HelloRhinoCommon
{
    /// <summary>
    /// Plug-in entry class that Rhino loads. It keeps a static reference to itself for other code.
    /// </summary>
    public class HelloRhinoCommonPlugin : PlugIn
    {
        public HelloRhinoCommonPlugin()
        {
            // Rhino creates the plug-in once, so Instance is set here and stays null until that
            // happens.
            Instance = this;
        }

        ///<summary>Gets the only instance of the HelloRhinoCommonPlugin plugin.</summary>
        public static HelloRhinoCommonPlugin Instance { get; private set; }
    }
}
