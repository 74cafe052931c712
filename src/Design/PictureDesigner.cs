namespace TorraNor.Drawing.Design {

    /// <summary>
    /// Designer of a <see cref="Picture"/> placed as an element; the Picture being designed
    /// itself gets the <see cref="RootDesigner"/>.
    /// </summary>
    public class PictureDesigner : ElementDesigner {
    }
}
