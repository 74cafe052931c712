/*
 * Edits a point list as text in a modal dialog of one "X, Y" line per point. EditValue asks the
 * provider for an IWindowsFormsEditorService and calls ShowDialog. ShowDialog fills a text box
 * with FormatPoints and, on OK, reads the text back with ParsePoints. If the points differ, as
 * SamePoints checks, the list's contents are replaced in place between component-changing and
 * component-changed notifications. Every path returns the incoming value object, never a new list.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Edits the points of a <see cref="PointList"/> in a modal dialog holding one "X, Y" line per point.
	/// </summary>
	/// <remarks>
	/// MultiPointShape.Points has no setter, so the list is changed in place (announced through
	/// the provider's IComponentChangeService) and the same list is returned.
	/// </remarks>
	public class PointListEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			PointList points = value as PointList;
			if (points == null || provider == null)
			{
				return value;
			}
			IWindowsFormsEditorService service =
				(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (service == null)
			{
				return value;
			}

			// The same culture is passed through so FormatPoints writes and ParsePoints reads
			// numbers and the list separator alike.
			Vector[] newPoints = ShowDialog(service, points, CultureInfo.CurrentCulture);
			// Null means the dialog was cancelled. Unchanged points return early so no change
			// notification is raised.
			if (newPoints == null || SamePoints(points, newPoints))
			{
				return value;
			}
			IComponentChangeService changes =
				(IComponentChangeService)provider.GetService(typeof(IComponentChangeService));
			// Instance and PropertyDescriptor come from the context, so notifications need both it
			// and the service. Without them the list is still changed, only silently.
			if (changes != null && context != null)
			{
				changes.OnComponentChanging(context.Instance, context.PropertyDescriptor);
			}
			// Clear then AddRange replaces the contents of the list in place.
			points.Clear();
			points.AddRange(newPoints);
			if (changes != null && context != null)
			{
				changes.OnComponentChanged(context.Instance, context.PropertyDescriptor, null, null);
			}
			return value;
		}

		/// <summary>
		/// Shows the dialog; returns the entered points, or null when it was cancelled.
		/// </summary>
		private static Vector[] ShowDialog(IWindowsFormsEditorService service, PointList points, CultureInfo culture)
		{
			string separator = culture.TextInfo.ListSeparator;
			Vector[] result = null;

			using (Form form = new Form())
			{
				Label promptLabel = new Label();
				TextBox textBox = new TextBox();
				Label errorLabel = new Label();
				Button okButton = new Button();
				Button cancelButton = new Button();

				promptLabel.Location = new Point(8, 8);
				promptLabel.Size = new Size(264, 20);
				promptLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				promptLabel.Text = "One point per line: X" + separator + " Y";

				textBox.Location = new Point(8, 30);
				textBox.Size = new Size(264, 230);
				textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				textBox.Multiline = true;
				textBox.AcceptsReturn = true;
				textBox.ScrollBars = ScrollBars.Vertical;
				textBox.WordWrap = false;
				textBox.Text = FormatPoints(points, culture);

				errorLabel.Location = new Point(8, 264);
				errorLabel.Size = new Size(264, 20);
				errorLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				errorLabel.ForeColor = Color.Red;

				okButton.Location = new Point(116, 290);
				okButton.Size = new Size(75, 23);
				okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				okButton.Text = "OK";
				// On a parse failure the message is shown and DialogResult stays unset, so the
				// dialog stays open for correction. Only a successful parse sets OK and closes it,
				// leaving the points in the captured result.
				okButton.Click += delegate(object sender, EventArgs e)
				{
					string error;
					result = ParsePoints(textBox.Text, culture, out error);
					if (result == null)
					{
						errorLabel.Text = error;
						return;
					}
					form.DialogResult = DialogResult.OK;
				};

				cancelButton.Location = new Point(197, 290);
				cancelButton.Size = new Size(75, 23);
				cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				cancelButton.Text = "Cancel";
				// The button's DialogResult closes the form, and form.CancelButton maps the Escape
				// key to it.
				cancelButton.DialogResult = DialogResult.Cancel;

				form.Text = "Edit Points";
				form.ClientSize = new Size(280, 321);
				form.MinimumSize = new Size(220, 200);
				form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterParent;
				form.CancelButton = cancelButton;
				form.Controls.AddRange(new Control[] { promptLabel, textBox, errorLabel, okButton, cancelButton });

				// Any result other than OK is treated as cancel; the using block disposes the form
				// either way.
				if (service.ShowDialog(form) != DialogResult.OK)
				{
					return null;
				}
			}
			return result;
		}

		private static string FormatPoints(PointList points, CultureInfo culture)
		{
			string separator = culture.TextInfo.ListSeparator;
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < points.Count; i++)
			{
				Vector point = points[i];
				// Both coordinates use the culture's number format. With separator "," a point
				// (1.5, 2) becomes the line "1.5, 2".
				text.Append(point.X.ToString(culture));
				text.Append(separator);
				text.Append(' ');
				text.Append(point.Y.ToString(culture));
				text.Append(Environment.NewLine);
			}
			return text.ToString();
		}

		/// <summary>
		/// Reads one "X, Y" point per non-blank line; returns null and a message on a bad line.
		/// </summary>
		private static Vector[] ParsePoints(string text, CultureInfo culture, out string error)
		{
			string separator = culture.TextInfo.ListSeparator;
			// Splitting on '\n' leaves a '\r' on each line from Environment.NewLine on Windows;
			// the Trim below removes it along with other whitespace.
			string[] lines = text.Split(new char[] { '\n' });
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			error = null;
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0)
				{
					continue;
				}
				// The split is on the exact separator string. With separator ",", "1.5, 2" gives
				// "1.5" and " 2", read as 1.5 and 2, while "1, 2, 3" gives three parts and fails.
				string[] parts = line.Split(new string[] { separator }, StringSplitOptions.None);
				float x, y;
				if (parts.Length != 2 ||
					!float.TryParse(parts[0].Trim(), NumberStyles.Float, culture, out x) ||
					!float.TryParse(parts[1].Trim(), NumberStyles.Float, culture, out y))
				{
					// The line number counts blank lines too, since i indexes every split line,
					// starting at 1.
					error = "Line " + (i + 1) + ": enter two numbers separated by '" + separator + "'.";
					return null;
				}
				result.Add(new Vector(x, y));
			}
			// Text with only blank lines yields an empty array, which empties the list if it had
			// points.
			return (Vector[])result.ToArray(typeof(Vector));
		}

		private static bool SamePoints(PointList points, Vector[] newPoints)
		{
			// A different count means changed; otherwise the points are compared by position using
			// Vector's != operator.
			if (points.Count != newPoints.Length)
			{
				return false;
			}
			for (int i = 0; i < newPoints.Length; i++)
			{
				if (points[i] != newPoints[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
