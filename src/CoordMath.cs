namespace TorraNor.Drawing
{
	using System;
	using System.Drawing;
  using System.Drawing.Drawing2D;

  ///<summary>
  /// Provides functions for converting coordinates between spaces.
  ///</summary>
  /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath"]/*' />
  public class CoordMath
	{
    /// <summary>
    /// Only static members are used, so the private constructor keeps the class from being
    /// instantiated.
    /// </summary>
    private CoordMath() {}

    /// <summary>
    /// Scratch array shared by every TransformRectangle call; it is guarded by a lock because it is
    /// static.
    /// </summary>
    private static PointF[] corners = new PointF[4];
		private static bool roundToDC = true;
    private static bool RoundToDC { get { return roundToDC; } set { roundToDC = value; } }

    ///<summary>
    /// Keeps CoordMath synchronized with a particular pixel rounding mode.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.SynchronizeConversion"]/*' />
    public static void SynchronizeConversion( PixelOffsetMode mode )
    {
      // Half and HighQuality shift pixel centres by half a pixel, so device coordinates are
      // floored instead of rounded to match what is drawn.
      RoundToDC = ( mode != PixelOffsetMode.Half && mode != PixelOffsetMode.HighQuality );
    }

    ///<summary>
    /// Rounds a number to the nearest integer.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.Round"]/*' />
    public static int Round( float n )
    {
      // A cast truncates toward zero, so negatives subtract .5 to round half away from zero: 2.5
      // gives 3, -2.5 gives -3, -2.4 gives -2.
      if ( n < 0 )
      {
        return ( int )( n - .5F );
      }
      else
      {
        return ( int )( n + .5F );
      }
    }

    ///<summary>
    /// Converts a single device units value to pixels.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.DeviceToPixel"]/*' />
    public static int DeviceToPixel( float n )
    {
      // The two branches must agree with SynchronizeConversion: 2.7 gives 3 when rounding and 2
      // when flooring.
      if ( roundToDC )
      {
        return Round( n );
      }
      else
      {
        return ( int )Math.Floor( n );
      }
    }

    /// <summary>
    /// Converts to pixels using the same rounding mode as DeviceToPixel.
    /// </summary>
    internal static Rectangle RectangleDeviceToPixel( RectangleF rectangle )
    {
      int x, y, width, height;

      if ( roundToDC )
      {
        x = Round( rectangle.X );
        y = Round( rectangle.Y );
        // Width and height come from the converted right and bottom edges rather than from
        // converting the size, so rectangles that share an edge still meet. For example, X 0.4 and
        // Width 1.2 give x 0 and right Round(1.6) = 2, so width is 2, not Round(1.2) = 1.
        width = Round( rectangle.X + rectangle.Width ) - x;
        height = Round( rectangle.Y + rectangle.Height ) - y;
      }
      else
      {
        x = (int)Math.Floor( rectangle.X );
        y = (int)Math.Floor( rectangle.Y );
        width = (int)Math.Floor( rectangle.X + rectangle.Width ) - x;
        height = (int)Math.Floor( rectangle.Y + rectangle.Height ) - y;
      }

      return new Rectangle( x, y, width, height );
    }

    ///<summary>
    /// Converts a device rectangle for use as Clip. This means that it will be
    /// expanded for any potential round up at an edge. Use RectangleDeviceToPixel
    /// for converting device coords to source pixel location.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.RectangleToClipBounds"]/*' />
    public static Rectangle RectangleToClipBounds( RectangleF floatBounds )
    {
      Rectangle rect = RectangleDeviceToPixel( floatBounds );
      // One extra pixel on each axis covers an edge that rounds up past the converted rectangle.
      rect.Width++;
      rect.Height++;
      return rect;
    }

    ///<summary>
    /// Converts a System.Drawing.Rectangle to a System.Drawing.RectangleF.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.RectangleToFloat"]/*' />
    public static RectangleF RectangleToFloat( Rectangle r )
    {
      return new RectangleF( r.X, r.Y, r.Width, r.Height );
    }

    ///<summary>
    /// Returns the bounding box of the four corners of a rectangle transformed by a matrix.
    ///</summary>
    public static RectangleF TransformRectangle( Matrix matrix, RectangleF rectangle )
    {
      // The lock keeps concurrent callers from overwriting each other's corners in the shared
      // static array.
      lock ( corners )
      {
        corners[0] = rectangle.Location;
        corners[1] = new PointF( rectangle.Right, rectangle.Top );
        corners[2] = new PointF( rectangle.Right, rectangle.Bottom );
        corners[3] = new PointF( rectangle.Left, rectangle.Bottom );
        // Corners are transformed in place, so the array holds device points from here on.
        matrix.TransformPoints( corners );
        float left = corners[0].X, top = corners[0].Y, right = left, bottom = top;
        for ( int i = 1; i < 4; i++ )
        {
          left = Math.Min( left, corners[i].X );
          top = Math.Min( top, corners[i].Y );
          right = Math.Max( right, corners[i].X );
          bottom = Math.Max( bottom, corners[i].Y );
        }
        // Axis-aligned bounds of the transformed corners; under rotation this is larger than the
        // rectangle itself.
        return RectangleF.FromLTRB( left, top, right, bottom );
      }
    }

    // Computes the scaling of pageUnit, pageScale and dpi.
    // Since it does not consider rotation or skew, it is suitable
    // for computing directional quantities like measurements,
    // but not for locations (which require GetPageToDeviceMatrix).
    internal static Scaling GetPageToDeviceScaling( GraphicsUnit pageUnit, float pageScale, Scaling dpi )
    {
      //
      // GraphicsUnit unit enum to ScaleTransform( sx, sy, MatrixOrder.Append )
      // ----------------------------------------------------------------------
      // Display -> no op
      // Pixel -> pageScale
      // Document -> dpi / 300 * pageScale
      // Point -> dpi / 72 * pageScale
      // Inch -> dpi * pageScale
      // Millimeter -> dpi / 25.4 * pageScale
      //
      switch( pageUnit )
      {
      // Only the units listed here are handled; any other value throws.
      case GraphicsUnit.Display:
        return Scaling.Identity;
      case GraphicsUnit.Pixel:
        return new Scaling( pageScale, pageScale );
      case GraphicsUnit.Inch:
        return dpi * pageScale;
      case GraphicsUnit.Millimeter:
        // Example: 96 dpi with a page scale of 1 gives about 3.78 device units per millimetre.
        return ( dpi / 25.4 ) * pageScale;
      case GraphicsUnit.Point:
        // Example: 96 dpi with a page scale of 1 gives 96 / 72, about 1.333 device units per
        // point.
        return ( dpi / 72 ) * pageScale;
      case GraphicsUnit.Document:
        return ( dpi / 300 ) * pageScale;
      default:
        throw new ArgumentException( "Invalid PageUnit: " + pageUnit, "pageUnit" );
      }
    }

    ///<summary>
    /// Creates a Rectangle defined by 2 points, expanding appropriately so the
    /// returned rectangle always has +width:+height.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.CreateRectangle"]/*' />
    public static Rectangle CreateRectangle( Point p1, Point p2 )
    {
      // Size may be negative here; it is normalized below so the result spans from the smaller to
      // the larger coordinate.
      Rectangle r = new Rectangle( p1, new Size( p2.X - p1.X, p2.Y - p1.Y ) );
      if ( r.Right < r.Left )
      {
        // Right is read before Width is negated. For example, p1 (5,5) and p2 (2,8) give width -3,
        // so X becomes 2 and Width becomes 3.
        r.X = r.Right;
        r.Width = -r.Width;
      }

      if ( r.Bottom < r.Top )
      {
        r.Y = r.Bottom;
        r.Height = -r.Height;
      }

      return r;
    }

    ///<summary>
    /// Creates a floating RectangleF defined by 2 points, expanding appropriately so the
    /// returned rectangle always has +width:+height.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.CreateRectangleF"]/*' />
    public static RectangleF CreateRectangleF( Point p1, Point p2 )
    {
      return CreateRectangleF( new Vector( p1 ), new Vector( p2 ) );
    }

    ///<summary>
    /// Creates a floating RectangleF defined by 2 points, expanding appropriately so the
    /// returned rectangle always has +width:+height.
    ///</summary>
    /// <include file='doc\CoordMath.uex' path='docs/doc[@for="CoordMath.CreateRectangleF1"]/*' />
    public static RectangleF CreateRectangleF( Vector p1, Vector p2 )
    {
      // Points that share a coordinate give zero width or height, not an error.
      RectangleF r = new RectangleF( p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y );
      if ( r.Right < r.Left )
      {
        r.X = r.Right;
        r.Width = -r.Width;
      }

      if ( r.Bottom < r.Top )
      {
        r.Y = r.Bottom;
        r.Height = -r.Height;
      }

      return r;
    }

    // Expects a valid rectangle, with Width and Height > 0
    internal static RectangleF RelativeToAbsoluteRectangle( RectangleF relative, RectangleF basis )
    {
      Vector basisSize = new Vector( basis.Size );
      // The relative position is scaled by the basis size and then offset by the basis location.
      Vector p1 = new Scaling( relative.X, relative.Y ) * basisSize + basis.Location;
      Vector p2 = new Scaling( relative.Width, relative.Height ) * basisSize + p1;
      // CreateRectangleF normalizes negative relative sizes, so a flipped relative rectangle still
      // yields positive width and height.
      return CreateRectangleF( p1, p2 );
	}

    internal static void GetBasis( Matrix m, out Vector xBasis, out Vector yBasis )
    {
      // Matrix.Elements is ordered m11, m12, m21, m22, dx, dy; the translation is ignored here.
      float[] e = m.Elements;
      xBasis = new Vector( e[0], e[1] );
      yBasis = new Vector( e[2], e[3] );
    }
  }
}
