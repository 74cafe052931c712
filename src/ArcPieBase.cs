using System.ComponentModel;
using System.Drawing;

namespace TorraNor.Drawing
{
	/// <summary>
	/// The base of the shapes that are a section of the ellipse filling the Bounds.
	/// </summary>
	/// <remarks>
	/// Angles are in degrees, measured clockwise from the x-axis, as in GDI+.
	/// </remarks>
	public abstract class ArcPieBase : BoundedShape
	{
		/// <summary>
		/// This is a constant so that DefaultValue can use it. The attribute and the constructor
		/// must agree, or the designer treats 90 as changed.
		/// </summary>
		private const float DefaultSweepAngle = 90f;

		private float startAngle;
		private float sweepAngle;

		/// <summary>
		/// Initializes a new quarter section starting at angle 0.
		/// </summary>
		protected ArcPieBase()
		{
			// startAngle stays 0, matching its DefaultValue(0f).
			sweepAngle = DefaultSweepAngle;
		}

		/// <summary>
		/// Initializes a new section of the ellipse filling the bounds.
		/// </summary>
		/// <param name="bounds">The bounds of the ellipse.</param>
		/// <param name="startAngle">The angle where the section starts.</param>
		/// <param name="sweepAngle">The angle the section spans.</param>
		protected ArcPieBase(RectangleF bounds, float startAngle, float sweepAngle)
			: base(bounds)
		{
			this.startAngle = startAngle;
			this.sweepAngle = sweepAngle;
		}

		/// <summary>
		/// Initializes a new section as a copy of another.
		/// </summary>
		/// <param name="original">The section to copy.</param>
		protected ArcPieBase(ArcPieBase original)
			: base(original)
		{
			this.startAngle = original.startAngle;
			this.sweepAngle = original.sweepAngle;
		}


		/// <summary>
		/// The angle, in degrees clockwise from the x-axis, where the section starts.
		/// </summary>
		[Category("Geometry")]
		[DefaultValue(0f)]
		[Description("The angle, in degrees clockwise from the x-axis, where the section starts.")]
		public float StartAngle
		{
			get { return startAngle; }
			set
			{
				// Equal values return early, so setting a value again raises no change.
				if (startAngle == value)
					return;

				startAngle = value;
				Changed(ChangeType.Shape);
			}
		}

		/// <summary>
		/// The angle, in degrees, from StartAngle to the end of the section.
		/// </summary>
		[Category("Geometry")]
		[DefaultValue(DefaultSweepAngle)]
		[Description("The angle, in degrees, from StartAngle to the end of the section; positive values go clockwise.")]
		public float SweepAngle
		{
			get { return sweepAngle; }
			set
			{
				if (sweepAngle == value)
					return;

				sweepAngle = value;
				Changed(ChangeType.Shape);
			}
		}
	}
}
