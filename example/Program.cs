using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using TorraNor.Drawing;
using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing.Example
{
	/// <summary>
	/// The example: with no argument a form with a Canvas and a Picture built in code;
	/// with "design" the designer host (see DesignHost.cs).
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			bool design = args.Length > 0 && args[0] == "design";
			if (design)
			{
				// Windows hands a drop to a window of the same program before DoDragDrop returns,
				// as the designer's drag to move expects; Mono's X11 drag and drop does so only
				// when Xlib runs synchronously.
				Environment.SetEnvironmentVariable("MONO_XSYNC", "1");
			}
			Application.EnableVisualStyles();
			if (design)
			{
				Application.Run(new DesignHost());
				return;
			}
			Form form = new Form();
			form.Text = "TorraNor.Drawing";
			form.ClientSize = new Size(640, 480);
			Canvas canvas = new Canvas();
			canvas.Dock = DockStyle.Fill;
			canvas.Picture = CreatePicture();
			form.Controls.Add(canvas);
			Application.Run(form);
		}

		/// <summary>
		/// One of each shape kind, a group, a shape with text and a rotated shape.
		/// </summary>
		public static Picture CreatePicture()
		{
			Picture picture = new Picture();
			picture.Size = new FSize(620, 460);

			picture.Elements.Add(new RectangleShape(new RectangleF(10, 10, 100, 60),
				new PenStyle(Color.Navy), new SolidBrushStyle(Color.LightSkyBlue)));

			RectangleShape rounded = new RectangleShape(new RectangleF(130, 10, 100, 60),
				new PenStyle(Color.DarkGreen), new HatchBrushStyle(HatchStyle.DiagonalCross, Color.Green, Color.White));
			rounded.Rounded = true;
			picture.Elements.Add(rounded);

			picture.Elements.Add(new EllipseShape(new RectangleF(250, 10, 100, 60),
				new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1), BrushBoundsType.Relative,
					Color.Yellow, Color.Red, LinearGradientMode.Horizontal)));

			PieShape pie = new PieShape(new RectangleF(370, 10, 80, 80), 0, 270);
			pie.BrushStyle = new SolidBrushStyle(Color.Orange);
			picture.Elements.Add(pie);

			ArcShape arc = new ArcShape(new RectangleF(470, 10, 80, 80), 180, 180);
			PenStyle thick = new PenStyle(Color.Purple);
			thick.Width = 4;
			arc.PenStyle = thick;
			picture.Elements.Add(arc);

			PolylineShape polygon = new PolylineShape(new Vector[] {
				new Vector(20, 120), new Vector(100, 110), new Vector(80, 190) }, true);
			polygon.BrushStyle = new SolidBrushStyle(Color.Khaki);
			picture.Elements.Add(polygon);

			picture.Elements.Add(new PolylineShape(new Vector[] {
				new Vector(130, 190), new Vector(160, 120), new Vector(190, 190), new Vector(220, 120) }, false));

			picture.Elements.Add(new SplineShape(new Vector[] {
				new Vector(250, 190), new Vector(280, 120), new Vector(310, 190), new Vector(340, 120) }, false));

			SplineShape closedSpline = new SplineShape(new Vector[] {
				new Vector(380, 120), new Vector(440, 130), new Vector(430, 190), new Vector(370, 180) }, true);
			closedSpline.BrushStyle = new SolidBrushStyle(Color.Pink);
			picture.Elements.Add(closedSpline);

			Group group = new Group();
			group.Elements.Add(new EllipseShape(new RectangleF(20, 230, 60, 60)));
			group.Elements.Add(new RectangleShape(new RectangleF(60, 260, 60, 60)));
			group.BrushStyle = new SolidBrushStyle(Color.SeaGreen);
			picture.Elements.Add(group);

			RectangleShape labelled = new RectangleShape(new RectangleF(160, 240, 160, 60));
			labelled.Text = "Text inside a shape";
			labelled.TextStyle = new TextStyle(Color.DarkRed);
			picture.Elements.Add(labelled);

			RectangleShape rotated = new RectangleShape(new RectangleF(380, 240, 120, 60),
				new SolidBrushStyle(Color.CornflowerBlue));
			rotated.Rotation = 30;
			picture.Elements.Add(rotated);

			return picture;
		}
	}
}
