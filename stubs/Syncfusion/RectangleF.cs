// Stand-in for Syncfusion.Drawing.RectangleF (Syncfusion is paid and not served). The code that
// names it only passes it along and calls none of its members, so it has none.
namespace Syncfusion.Drawing
{
    public struct RectangleF
    {
    }
}
