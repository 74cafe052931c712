/*
 * Serves as an abstract Shape whose geometry is a PointList; subclasses build the drawn figure by
 * filling a GraphicsPath in UpdatePath. Path and Bounds are computed on demand and cached, with
 * updatePath and updateBounds marking them stale. OnPointsChanged sets both flags, raises a Bounds
 * change and fires PointsChanged. The Location, Size and Bounds setters translate or scale the
 * points instead of storing a rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using TorraNor.Drawing.Design;
using TorraNor.Drawing.Properties;

namespace TorraNor.Drawing {
    // Abstract base class which has a PointList property, a path (GraphicsPath) and Bounds

    [Designer(typeof(MultiPointShapeDesigner))]
	public abstract class MultiPointShape : Shape {

        private PointList points;
        private GraphicsPath path;
        private bool updatePath;
        private RectangleF bounds;
        private bool updateBounds;
        
        /// <summary>
        /// Called from the Path getter only when the path is stale, on a path that has just been
        /// reset.
        /// </summary>
        protected abstract void UpdatePath(GraphicsPath path);
        

        protected MultiPointShape() : this(null, false) {
        }

        
        /// <summary>
        /// Null points give an empty list, and both caches start stale.
        /// </summary>
        protected MultiPointShape(Vector[] points, bool closed) {
            this.points = new PointList(this);
            if (points != null)
                this.points.AddRange(points);
            updatePath = true;
            updateBounds = true;
            flags.Closed = closed;
        }

        
        /// <summary>
        /// The copy gets its own PointList filled from the original's points, and stale caches, so
        /// it builds its own path.
        /// </summary>
        protected MultiPointShape(MultiPointShape original) : base(original) {
            points = new PointList(this, original.points.Count);
            original.points.CopyTo(points);
            updatePath = true;
            updateBounds = true;
        }


        [Category("Geometry"),
        DefaultValue(false),
        Description("If true, the last point will be connected to the first when drawing the edge.")]
        public bool Closed {
            get {
                return flags.Closed;
            }
            // Setting the same value does nothing. A real change goes through OnPointsChanged
            // because closing or opening the figure changes the path.
            set {
                if (flags.Closed == value)
                    return;
                flags.Closed = value;
                OnPointsChanged(EventArgs.Empty);
            }
        }
		

        [Category("Geometry"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PointList Points {
            get {
                return points;
            }
        }
		
		
        public sealed override Vector Location {
            get {
                return (Vector) Bounds.Location;
            }
            // Translates every point by the difference from the current bounds corner. Example:
            // bounds at (2, 3) set to (10, 3) move every point by (8, 0).
            set {
                if (Location != value) {
                    points.Translate(value - (Vector) Bounds.Location);
                }
            }
        }

        
        public sealed override FSize Size {
            get {
                return (FSize) Bounds.Size;
            }
            // Scales the points from the current Bounds onto a rectangle with the same Location
            // and the new size, so doubling the width doubles each point's distance from the left
            // edge.
            set {
                if (Size != value) {
                    ScaleToRectangle(new RectangleF(Location, value));
                }
            }
        }


        private void ScaleToRectangle(RectangleF r) {
            points.Scale(new ScalingTranslation(Bounds, r));
        }
		

        public sealed override RectangleF Bounds {
            get {
                // Computed through the virtual GetBounds only after a change marks it stale.
                if (updateBounds) {
                    bounds = GetBounds();
                    updateBounds = false;
                }
                return bounds;
            }
            set {
                if (Bounds != value)
                    ScaleToRectangle(value);
            }
        }

        
        protected virtual RectangleF GetBounds() {
            return points.GetBounds();
        }

        
        protected GraphicsPath Path {
            get {
                // The path is created once and reused; it is reset and rebuilt only when stale.
                if (path == null)
                    path = new GraphicsPath();
                if (updatePath) {
                    path.Reset();
                    UpdatePath(path);
                    updatePath = false;
                }
                return path;
            }
        }


        /// <summary>
        /// Writes the matrix into the points themselves and then resets the transformation; does
        /// nothing when untransformed.
        /// </summary>
        public void ApplyTransformation() {
            if (!IsTransformed)
                return;
            points.Transform(Matrix);
            ResetTransformation();
        }
        
        
        protected internal sealed override void ConvertPage(GraphicsUnit unit, float scale, Scaling conversion) {
            // An identity conversion returns early; otherwise the base converts its part and the
            // points are scaled by the conversion.
            if (conversion.IsIdentity)
                return;
            base.ConvertPage(unit, scale, conversion);
            points.Scale(conversion);
        }
		

        protected sealed override void AddPathPoints(GraphicsPath destination, RectangleF destinationBounds) {
            // Fewer than two points add nothing. Otherwise the cached path is appended
            // unconnected, then rescaled from Bounds onto destinationBounds when they differ. The
            // temporary Matrix is disposed by the using block.
            if (Points.Count < 2)
                return;
            destination.AddPath(Path, false);
            if (destinationBounds != Bounds) {
                ScalingTranslation scaling = new ScalingTranslation(Bounds, destinationBounds);
                using (Matrix m = scaling.GetMatrix())
                    destination.Transform(m);
            }
        }

        
        protected override void DrawFill(Graphics graphics, Brush brush) {
            graphics.FillPath(brush, Path);
        }


        protected override void DrawEdge(Graphics graphics, Pen pen) {
            graphics.DrawPath(pen, Path);
        }


		[Category("Property Changed"), 
		Description("Occurs when the Points property changes.")]
		public event EventHandler PointsChanged {
			add {
				AddHandler(PointsChangedEvent, value);
			}
			remove {
				RemoveHandler(PointsChangedEvent, value);
			}
		}
		/// <summary>
		/// One key shared by all instances identifies this event's handlers in the event store.
		/// </summary>
		private static readonly int PointsChangedEvent = EventsProperty.CreateEventKey();
		
		
		internal virtual void OnPointsChanged(EventArgs e) {
			// Both caches are marked stale before Changed and the handlers run, so anything
			// reading Bounds or Path then gets fresh values.
			updatePath = true;
			updateBounds = true;
			Changed(ChangeType.Bounds);
			EventHandler handler = FindHandler(PointsChangedEvent) as EventHandler;
			if (handler != null)
				handler(this, e);
		}
		
	}
	
}
