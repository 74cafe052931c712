/*
 * Converts cap styles between the library's LineCapData enum and the GDI+ LineCap enum in both
 * directions, with one switch case per cap kind, so a round trip through both methods returns each
 * of the ten listed values unchanged.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Design;

namespace TorraNor.Drawing.Styles {
  internal sealed class LineCapUtility {
    /// <summary>
    /// Each of the ten named LineCapData values maps to the LineCap member with the same name.
    /// </summary>
    internal static LineCap DataToLineCap(LineCapData data) {
      switch(data) {
        case LineCapData.ArrowAnchor : return LineCap.ArrowAnchor; 
        case LineCapData.Custom      : return LineCap.Custom;      
        case LineCapData.DiamondAnchor:return LineCap.DiamondAnchor;
        case LineCapData.Flat        : return LineCap.Flat;        
        case LineCapData.NoAnchor    : return LineCap.NoAnchor;    
        case LineCapData.Round       : return LineCap.Round;       
        case LineCapData.RoundAnchor : return LineCap.RoundAnchor; 
        case LineCapData.Square      : return LineCap.Square;      
        case LineCapData.SquareAnchor: return LineCap.SquareAnchor;
        case LineCapData.Triangle    : return LineCap.Triangle;    
        // Any other value, such as an undefined number cast to LineCapData, becomes Flat instead
        // of throwing.
        default                      : return LineCap.Flat;
      }
    }
              
    internal static LineCapData LineCapToData(LineCap value) {
      LineCapData data;
      switch(value) {
        case LineCap.ArrowAnchor : data = LineCapData.ArrowAnchor; break;
        case LineCap.Custom      : data = LineCapData.Custom;      break;
        case LineCap.DiamondAnchor:data = LineCapData.DiamondAnchor;break;
        case LineCap.Flat        : data = LineCapData.Flat;        break;
        case LineCap.NoAnchor    : data = LineCapData.NoAnchor;    break;
        case LineCap.Round       : data = LineCapData.Round;       break;
        case LineCap.RoundAnchor : data = LineCapData.RoundAnchor; break;
        case LineCap.Square      : data = LineCapData.Square;      break;
        case LineCap.SquareAnchor: data = LineCapData.SquareAnchor;break;
        case LineCap.Triangle    : data = LineCapData.Triangle;    break;
        // Unlisted inputs, including LineCap.AnchorMask, also map to Flat, so a round trip of such
        // a value ends at Flat.
        default                  : data = LineCapData.Flat;        break;
      }
      return data;
    }
  }
}
