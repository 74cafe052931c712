/*
 * Three drawing choices: edge only, fill only, or edge and fill.
 */
namespace TorraNor.Drawing
{
    public enum ShapeDrawAction
    {
        Edge, Fill, EdgeAndFill
    }
}
