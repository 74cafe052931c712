using System;
using System.Windows.Forms;
using System.Drawing;
using TorraNor.Drawing.Properties;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Contains the arguments for the DrawContent event in Canvas.  The methods
	/// and properties of this class help provide access to the freshly-initialized
	/// graphics context in the control.
	/// </summary>

	public class DrawEventArgs : EventArgs
	{
		private Control				control;
		private TopBufferProperty	topBuffer;
		private Picture				picture;

		/// <summary>
		/// Instances start empty. Initialize must run before any member other than Picture is used,
		/// or that member throws NullReferenceException.
		/// </summary>
		internal DrawEventArgs()
		{
		}
		
		/// <summary>
		/// BackColor of the control in which DrawEventArgs are raised.
		/// </summary>
		public Color BackgroundColor
		{
			get { return control.BackColor; }
		}
		
		/// <summary>
		/// BackgroundImage of the control in which DrawEventArgs are raised.
		/// </summary>
		public Image BackgroundImage
		{
			get { return control.BackgroundImage; }
		}
		
		/// <summary>
		/// Graphics context of the control in which DrawEventArgs are raised.
		/// </summary>
		public Graphics Graphics
		{
			get { return topBuffer.Graphics; }
		}

		/// <summary>
		/// Bounds of the clipping region in the current drawing operation.
		/// </summary>
		public Rectangle ClipRectangle
		{
			get { return topBuffer.ClipBounds; }
		}
		
		/// <summary>
		/// Picture being drawn in the control.
		/// </summary>
		public Picture Picture
		{
			get {return picture;}
		}
		
		internal TopBufferProperty TopBufferProperty
		{
			get { return topBuffer; }
		}
		
		internal void Initialize(Control control, Picture picture, TopBufferProperty topBuffer)
		{
			this.control		= control;
			this.topBuffer		= topBuffer;
			this.picture		= picture;
		}
		
		/// <summary>
		/// Union the specified clipping region into the both the active erase
		/// and draw clipping regions.
		/// </summary>
		/// <param name="r">Clipping region affected.</param>
		public void UnionClipRegion(Rectangle r)
		{
			// The same rectangle goes into both the erase and the draw region, so the two regions
			// grow together.
			topBuffer.UnionEraseRegion(r);
			topBuffer.UnionDrawRegion(r);
		}
		
		/// <summary>
		/// Determine if the clipping region intersects with the given
		/// rectangle.
		/// </summary>
		/// <param name="r">Rectangle to probe the clipping region with.</param>
		/// <returns>True if the rectangle intersects the clipping region, and
		/// false if the rectangle does not intersect the clipping region.</returns>
		public bool IntersectsClipRegion(Rectangle r)
		{
			return topBuffer.IntersectsClipRegion(r);
		}
		
		/// <summary>
		/// Draw the current control's background using the current brush
		/// style.
		/// </summary>
		public void DrawBackground()
		{
			// Paints through the top buffer's Graphics, not a context taken from the control.
			Canvas.DrawControlBackground(control, Graphics);
		}

		/// <summary>
		/// Clears all three references. Afterwards every member that reads control or topBuffer
		/// throws NullReferenceException, and Picture returns null, until Initialize runs again.
		/// </summary>
		internal void Reset()
		{
			control				= null;
			picture				= null;
			topBuffer			= null;
		}
	}
}
