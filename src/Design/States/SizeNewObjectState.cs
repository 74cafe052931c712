using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.ComponentModel;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design.States
{
	internal class SizeNewObjectState : CreateState
	{
		Element newObject = null;
		bool useCenter = false;
		Vector begin;

		public SizeNewObjectState(RootDesigner designer)
			: base(designer)
		{
		}

		/// <summary>
		/// Creates the element at the snapped press point. Arcs and pies are anchored by their
		/// centre, other elements by their location.
		/// </summary>
		protected override void Enter()
		{
			ElementToolboxItem toolboxItem;
			newObject = CreateUnsitedElement(out toolboxItem);
			if (newObject == null)
				return; // Tool cannot create component

			begin = SnapToGridDeviceToPicture(d.MouseBegin);

			if (newObject is ArcPieBase)
			{
				useCenter = true;
				newObject.Center = begin; // use center, not real location
			}
			else
			{
				useCenter = false;
				newObject.Location = begin;
			}

			if (newObject is Shape)
				newObject.Size = DefaultShapeSize;

			if (newObject is RectangleShape && toolboxItem.Rounded)
				((RectangleShape) newObject).Rounded = true;

			// Keeps the starting bounds; MouseUpLeft restores them inside the transaction before
			// setting the final ones.
			d.ReferenceBounds = newObject.Bounds;

			d.View.Capture = true;
			d.View.AllAdornmentsInvisible();
		}

		public override void MouseMoveLeft(System.Drawing.Point point)
		{
			Vector end;
			System.Drawing.RectangleF rect = CreateBounds(point, out end);

			// A drag with zero width or height changes nothing.
			if (rect.Width == 0 || rect.Height == 0)
				return;

			// The element stays hidden until the drag passes IsValidDeviceDrag.
			if (!newObject.Visible)
			{
				if (!IsValidDeviceDrag(point))
					return;
				newObject.Visible = true;
			}

			if (useCenter)
			{
				double degree = (end - begin).DegreeAngle;
				ArcPieBase arcPie = (ArcPieBase) newObject; // avoid doing cast twice

				// The start angle snaps to the quadrant of the drag direction; for example, 135
				// degrees gives 90.
				if (degree >= 0 && degree < 90)
					arcPie.StartAngle = 0;
				else if (degree >= 90 && degree < 180)
					arcPie.StartAngle = 90;
				else if (degree >= 180 && degree < 270)
					arcPie.StartAngle = 180;
				else
					arcPie.StartAngle = 270;

				// rect spans from the centre to the drag point, so the full size is twice that; a
				// 30x20 drag gives 60x40.
				arcPie.Size = (FSize) rect.Size * 2;
				arcPie.Center = begin;
			}
			else
			{
				// Setting the bounds is necessary to keep bitmaps at their original resolution.
				newObject.Bounds = rect;
			}

			// force updated info. there could have been no changes
			d.View.UpdateStatusBar(newObject);
		}

		private System.Drawing.RectangleF CreateBounds(System.Drawing.Point p, out Vector end)
		{
			end = SnapToGridDeviceToPicture(p);

			// if no snap point change, still move in appropriate direction
			if (d.Grid.Snap)
			{
				// If snapping left a coordinate on the start line, it is pushed one grid step in
				// the drag direction, so that side is never zero.
				if (end.X == begin.X)
					end.X += MinDelta(d.PointDeviceToPicture(p).X - begin.X, d.Grid.Spacing.Width);
				if (end.Y == begin.Y)
					end.Y += MinDelta(d.PointDeviceToPicture(p).Y - begin.Y, d.Grid.Spacing.Height);
			}

			float width = Math.Abs(end.X - begin.X);
			float height = Math.Abs(end.Y - begin.Y);

			// Shift trims the longer side to the shorter one and keeps the drag direction; 40x25
			// becomes 25x25.
			if ((Control.ModifierKeys & Keys.Shift) != 0 && width != height) // make square
			{
				if (width > height)
				{
					width = height;
					if (end.X < begin.X)
						end.X = begin.X - width;
					else
						end.X = begin.X + width;
				}
				else
				{
					height = width;
					if (end.Y < begin.Y)
						end.Y = begin.Y - height;
					else
						end.Y = begin.Y + height;
				}
			}

			System.Drawing.RectangleF rect = CoordMath.CreateRectangleF(begin, end);

			// Alt mirrors the rectangle around begin and doubles both sides, so begin ends up at
			// its centre.
			if ((Control.ModifierKeys & Keys.Alt) != 0) // create from center
			{
				if (end.X > begin.X)
					rect.X -= rect.Width;
				if (end.Y > begin.Y)
					rect.Y -= rect.Height;

				rect.Width *= 2;
				rect.Height *= 2;
			}

			return rect;
		}

		/// <summary>
		/// Returns min with the sign of delta; a delta of zero counts as positive.
		/// </summary>
		private float MinDelta(float delta, float min)
		{
			return delta >= 0 ? min : -min;
		}

		public override void MouseMoveNone(System.Drawing.Point point)
		{
			// cancel operation (mimics PowerPoint)
			Abort();
		}

		public override void MouseLeave()
		{
			Abort();
		}

		/// <summary>
		/// On any failure the element is disposed through Abort, and the return skips a second
		/// Exit.
		/// </summary>
		public override void MouseUpLeft(System.Drawing.Point point)
		{
			try
			{
				// object is actually added to picture at this point

				// remove object, or it might muck up when changing designers
				d.Picture.Elements.Remove(newObject);

				System.Drawing.RectangleF rect = newObject.Bounds;

				string description = $"Create {newObject.GetType().Name}";

				using (DesignerTransaction t = d.CreateTransaction(description))
				{
					d.DesignerHost.Container.Add(newObject);
					// Resets to the starting bounds, so the Location and Size sets below are made
					// from that starting state.
					newObject.Bounds = d.ReferenceBounds;

					// set the Location and Size properties through design service, so that
					// the property grid will update
					PropertyDescriptorCollection props = TypeDescriptor.GetProperties(newObject);
					props["Location"].SetValue(newObject, (Vector) rect.Location);
					props["Size"].SetValue(newObject, (FSize) rect.Size);

					// path cannot be created without visibility being set first
					// (but must not be added directly to picture or host won't serialize it)
					newObject.Visible = true;
					d.SelectElement(newObject);
					t.Commit();
				}

				// needs to be updated only after successful add
				d.ToolboxService.SelectedToolboxItemUsed();
			}
			catch
			{
				Abort();
				return;
			}
			Exit();
		}

		/// <summary>
		/// Disposes any partly built element; newObject is null when the tool could not create one.
		/// </summary>
		protected override void Abort()
		{
			if (newObject != null)
				newObject.Dispose();
			Exit();
		}

		/// <summary>
		/// Clears the drag state before changing state, so no capture or reference bounds carry
		/// over.
		/// </summary>
		private void Exit()
		{
			newObject = null;
			d.View.Capture = false;
			d.View.DefaultAdornmentsVisible();
			d.ReferenceBounds = System.Drawing.RectangleF.Empty;

			if (d.ToolboxService.GetSelectedToolboxItem() == null)
				ChangeState(State.ObjectsSelected);
			else
				// still using the same tool; back to selection point (continue adding)
				ChangeState(State.SelectCreationPoint);
		}
	}
}
