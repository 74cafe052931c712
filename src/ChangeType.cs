using System;
namespace TorraNor.Drawing
{
    // Summary:
    //     Defines constant that have to do with changing something.
    public enum ChangeType
    {
        Nothing = 0,
        PictureInvalidated = 1,
        /// <summary>
        /// The Child values follow their own values: Display and ChildDisplay, Bounds and
        /// ChildBounds, Shape and ChildShape.
        /// </summary>
        Display = 2,
        ChildDisplay = 3,
        Bounds = 4,
        ChildBounds = 5,
        Shape = 6,
        ChildShape = 7,
        ShareableOn = 8,
        ShareableOff = 9,
        EnabledOn = 10,
        ChildEnabledOn = 11,
        EnabledOff = 12,
        VisibleOn = 13,
        VisibleOff = 14,
    }
}
