/*
 * A System.Diagnostics.Switch whose integer setting holds a bitmask of trace categories; static
 * properties read and set bits on the single private instance. Every writer is marked Conditional
 * on TRACE_DISPLAY, so calls to it are omitted unless the calling code is compiled with that
 * symbol. Each writer checks its category flag and then writes one Trace line, indented two spaces
 * per level of a shared static counter.
 */
namespace TorraNor.Drawing
{
	using System;
  using System.Diagnostics;

  /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace"]/*' />
  public class DisplayTrace : Switch
	{
		//
		// Static Functions
		//
    // Debug Level accessors
    private static DisplayTrace instance = new DisplayTrace();
    /// <summary>
    /// One bit per trace category; All is the OR of all five bits.
    /// </summary>
    [Flags]
      /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.Flags"]/*' />
    public enum Flags : uint
    {
      /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.Flags.Elements"]/*' />
      Elements = 0x1,
      /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.Flags.ElementFlags"]/*' />
      ElementFlags = 0x2,
      /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.Flags.PixelBounds"]/*' />
      PixelBounds = 0x4,
      /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.Flags.Clipping"]/*' />
      Clipping = 0x8,
      /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.Flags.Branches"]/*' />
      Branches = 0x10,
      /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.Flags.All"]/*' />
      All = Elements | ElementFlags | PixelBounds | Clipping | Branches
    }
    /// <summary>
    /// Reinterprets the switch's integer setting as the flag mask and writes it back the same way.
    /// </summary>
    private Flags FlagsValue
    {
      get
      {
        return ( Flags )SwitchSetting;
      }
      set
      {
        SwitchSetting = ( int )value;
      }
    }
    /// <summary>
    /// Sets or clears only the bits in f and leaves the rest untouched; clearing PixelBounds from
    /// 0x5 leaves 0x1.
    /// </summary>
    private void SetFlags( Flags f, bool value )
    {
      if( value )
      {
        FlagsValue |= f;
      }
      else
      {
        FlagsValue = FlagsValue & ~f;
      }
    }
    /// <summary>
    /// Every bit of f must be set, so for All this needs all five categories.
    /// </summary>
    private bool AllSet( Flags f )
    {
      return ( FlagsValue & f ) == f;
    }
    /// <summary>
    /// True when at least one bit of f is set.
    /// </summary>
    private bool AnySet( Flags f )
    {
      return ( FlagsValue & f ) != 0;
    }

    /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.TraceElements"]/*' />
    public static bool TraceElements
    {
      get { return instance.AllSet( Flags.Elements ); }
      set { instance.SetFlags( Flags.Elements, value ); }
    }
    /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.TraceFlags"]/*' />
    public static bool TraceFlags
    {
      get { return instance.AllSet( Flags.ElementFlags ); }
      set { instance.SetFlags( Flags.ElementFlags, value ); }
    }
    /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.TracePixelBounds"]/*' />
    public static bool TracePixelBounds
    {
      get { return instance.AllSet( Flags.PixelBounds ); }
      set { instance.SetFlags( Flags.PixelBounds, value ); }
    }
    /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.TraceClipping"]/*' />
    public static bool TraceClipping
    {
      get { return instance.AllSet( Flags.Clipping ); }
      set { instance.SetFlags( Flags.Clipping, value ); }
    }
    /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.TraceBranches"]/*' />
    public static bool TraceBranches
    {
      get { return instance.AllSet( Flags.Branches ); }
      set { instance.SetFlags( Flags.Branches, value ); }
    }

    /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.TraceAny"]/*' />
    public static bool TraceAny
    {
      // True when any category is on, unlike TraceAll, which needs every one.
      get { return instance.AnySet( Flags.All ); }
    }
    /// <include file='doc\DisplayTrace.uex' path='docs/doc[@for="DisplayTrace.TraceAll"]/*' />
    public static bool TraceAll
    {
      get { return instance.AllSet( Flags.All ); }
      // Turns every category on or off at once.
      set { instance.SetFlags( Flags.All, value ); }
    }

    /// <summary>
    /// Shared nesting depth for indentation; Increment and Decrement calls must be paired, and
    /// ResetIndent returns it to zero.
    /// </summary>
    private static int indent = 0;
    [Conditional("TRACE_DISPLAY")]
    internal static void IncrementIndent()
    {
      indent++;
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void DecrementIndent()
    {
      indent--;
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void ResetIndent()
    {
      indent = 0;
    }

    // ElementFlags
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteFlags( string location, ElementFlags f )
    {
      WriteFlagsLine( location, "{0}", f );
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void WritePushStackFlags( string location, ElementFlags stackTop, ElementFlags f )
    {
      WriteFlagsLine( location, "st> {0}  in> {1}", stackTop, f );
    }
    /// <summary>
    /// Empty body, so this overload produces no output.
    /// </summary>
    [Conditional("TRACE_DISPLAY")]
    internal static void WritePushStackFlags( string location, ElementFlags stackTop )
    {
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteCombinedFlags( string location, ElementFlags combined, ElementFlags f )
    {
      WriteFlagsLine( location, "cmb> {0}  in> {1}", combined, f );
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteStackFlags( string location, ElementFlags stackTop )
    {
      WriteFlagsLine( location, "st> {0}", stackTop );
    }
    /// <summary>
    /// Not conditional itself, but only reached from conditional writers; writes only while the
    /// ElementFlags category is on.
    /// </summary>
    private static void WriteFlagsLine( string location, string formatString, params object[] args )
    {
      if( instance != null && TraceFlags )
      {
        WriteLine( location, formatString, args );
      }
    }

    // Writes the name of an element to the output stream
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteElement( string location, Element element )
    {
      if( TraceElements )
      {
        WriteLineNoArgs( location, element.Name );
      }
    }
    /// <summary>
    /// Empty body, so ending an element writes nothing.
    /// </summary>
    [Conditional("TRACE_DISPLAY")]
    internal static void EndElement()
    {
    }

    // Pixel Bounds
    [Conditional("TRACE_DISPLAY")]
    internal static void WritePixelBoundsStack( string location, System.Drawing.Rectangle stackTop, System.Drawing.Rectangle pixelBounds )
    {
      if( TracePixelBounds )
      {
        WriteLine( location, "st> {0} in> {1}", stackTop, pixelBounds );
      }
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteClipDataStack( string location, System.Drawing.RectangleF stackTop, System.Drawing.RectangleF drawClip )
    {
      if( TraceClipping )
      {
        WriteLine( location, "st> {0} in> {1}", stackTop, drawClip );
      }
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void WritePixelBounds( string location, System.Drawing.Rectangle pixelBounds )
    {
      if( TracePixelBounds )
      {
        WriteLineNoArgs( location, pixelBounds.ToString() );
      }
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void WritePixelBounds( string location )
    {
      if( TracePixelBounds )
      {
        WriteLineNoArgs( location );
      }
    }

    // Clipping
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteClip( string location, System.Drawing.Rectangle clip )
    {
      if( TraceClipping )
      {
        WriteLineNoArgs( location, clip.ToString() );
      }
    }
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteClip( string location )
    {
      if( TraceClipping )
      {
        WriteLineNoArgs( location );
      }
    }

    // Visibility
    [Conditional("TRACE_DISPLAY")]
    internal static void WriteBranch( string location )
    {
      if( TraceBranches )
      {
        WriteLineNoArgs( location );
      }
    }

    //
    // Helper Methods
    //
    private static void WriteLine( string location, string formatString, params object[] args )
    {
      // With indent 2, location "Draw" and message "x", the line is four spaces followed by "Draw:
      // x".
      Trace.WriteLine( string.Format( "{0}{1}: {2}", new string( ' ', indent * 2 ), location, string.Format( formatString, args ) ) );
    }

    private static void WriteLineNoArgs( string location, string s )
    {
      Trace.WriteLine( string.Format( "{0}{1}: {2}", new string( ' ', indent * 2 ), location, s ) );
    }
    private static void WriteLineNoArgs( string location )
    {
      // Without a message the colon is also left out.
      Trace.WriteLine( string.Format( "{0}{1}", new string( ' ', indent * 2 ), location ) );
    }
    /// <summary>
    /// The private constructor means only the static instance exists; the base receives the switch
    /// name under which its setting is configured.
    /// </summary>
    private DisplayTrace()
      : base("DisplayTrace", "Traces flag operations and display pass.")
    {}
  }
}
