namespace TorraNor.Drawing
{
    public enum VerticalAlignment
    {
        Top,
        /// <summary>
        /// Center is the middle of the three values.
        /// </summary>
        Center,
        Bottom,
    }
}
