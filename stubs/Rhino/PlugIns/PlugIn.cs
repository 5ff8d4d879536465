// Stand-in for RhinoCommon's PlugIn: the base of the one class that Rhino creates from a plug-in.
namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
    }
}
