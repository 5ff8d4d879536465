// Stand-in for RhinoCommon's RhinoView. No renderer is rebuilt: a capture is a blank bitmap of the
// view's size.
using System.Drawing;

namespace Rhino.Display
{
    public class RhinoView
    {
        private readonly Size size;

        public RhinoView(int width, int height)
        {
            size = new Size(width, height);
        }

        /// <summary>
        /// A view with no area can't be drawn, so its capture fails and returns null.
        /// </summary>
        public Bitmap CaptureToBitmap(bool grid, bool worldAxes, bool cplaneAxes)
        {
            if (size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            return new Bitmap(size.Width, size.Height);
        }
    }
}
