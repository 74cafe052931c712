/*
 * Byte-sized enum of four gradient kinds; TwoColor is zero, the default.
 */
namespace TorraNor.Drawing.Styles
{
    public enum GradientType : byte
    {
        TwoColor,
        TwoColorBell,
        TwoColorTriangular,
        MultipleColor,
    }
}
