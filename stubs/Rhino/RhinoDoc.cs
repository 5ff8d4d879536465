// Stand-in for RhinoCommon's RhinoDoc and its view table: a document has one active view, or none.
using Rhino.Display;

namespace Rhino
{
    public class RhinoDoc
    {
        public RhinoDoc(RhinoView activeView)
        {
            Views = new ViewTable(activeView);
        }

        public ViewTable Views { get; }
    }

    public class ViewTable
    {
        public ViewTable(RhinoView activeView)
        {
            ActiveView = activeView;
        }

        public RhinoView ActiveView { get; }
    }
}
