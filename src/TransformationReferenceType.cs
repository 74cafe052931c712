using System;
namespace TorraNor.Drawing
{
    // Summary:
    //     Specifies the type of corner of the Bounds.
    public enum TransformationReferenceType : byte
    {
        // Type: TorraNor.Drawing.TransformationReferenceType
        // Summary:
        //     Specifies the type of corner of the Bounds.
        Center,
        /// <summary>
        /// LeftTop through RightBottom are 1 to 8, the same values as the same-named GrabHandle
        /// members.
        /// </summary>
        LeftTop,
        CenterTop,
        RightTop,
        LeftCenter,
        RightCenter,
        LeftBottom,
        CenterBottom,
        RightBottom,
        Absolute,
        Relative,
    }
}
