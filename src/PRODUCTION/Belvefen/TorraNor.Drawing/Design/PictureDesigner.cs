namespace TorraNor.Drawing.Design {
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;

    /// <summary>
    /// Designer of a <see cref="Picture"/> placed inside another Picture (the Picture being
    /// designed itself gets the <see cref="RootDesigner"/>). The placed Picture's class creates
    /// its own elements and styles, so the designer does not serialize them.
    /// </summary>
    public class PictureDesigner : ElementDesigner {

        protected override void PreFilterProperties(IDictionary properties) {
            base.PreFilterProperties(properties);
            HideProperty(properties, "Elements");
            HideProperty(properties, "StyleDefinitions");
        }

        // Not serialized, and not offered for editing since changes would not be kept.
        private static void HideProperty(IDictionary properties, string name) {
            PropertyDescriptor property = (PropertyDescriptor)properties[name];
            if (property == null)
                return;
            properties[name] = TypeDescriptor.CreateProperty(property.ComponentType, property,
                DesignerSerializationVisibilityAttribute.Hidden, BrowsableAttribute.No);
        }
    }
}
