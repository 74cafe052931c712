/*
 * Groups child elements under a Composite whose Bounds are the union of the children's internal
 * bounds. That union is cached and recomputed only when flags.InternalBounds marks it stale.
 * Setting Location, Size or Bounds moves or rescales the children instead of storing a rectangle,
 * then caches their new union. Changed forwards change notices to the parent and to any
 * TransformProperty. PrepareDraw and Draw push composite flags on the DrawContext, visit the
 * children and pop the flags in finally blocks. ApplyTransformation bakes the group's matrix into
 * its children, and UnGroup moves them into the parent.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.ComponentModel.Design;
using TorraNor.Drawing.Properties;
using TorraNor.Drawing.Design;

namespace TorraNor.Drawing {
    // DESIGN
    // The purpose of a Group is to logically and, as possible, physically group a number of elements.
    // Group returns its internal Bounds to its parent.
    // We can ungroup the elements by having all elements as children to the Group's Parent.

	[Designer(typeof(GroupDesigner))]
	public class Group : Composite {
		
        /// <summary>
        /// Cached union of the children's internal bounds. It is valid while flags.InternalBounds
        /// is false; otherwise CheckInternalBounds rebuilds it from ComputeInternalBounds.
        /// </summary>
        private RectangleF internalBounds;
        
        
        public Group() {
        }


        public Group(Group original) : base(original) {
        }


        /// <summary>
        /// Location and Size both go through the Bounds setter, which moves or scales the children;
        /// neither keeps a value of its own.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Vector Location {
            get {
                return (Vector) Bounds.Location;
            }
            set {
                Bounds = new RectangleF((PointF) value, Bounds.Size);
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override FSize Size {
            get {
                return (FSize) Bounds.Size;
            }
            set {
                Bounds = new RectangleF(Bounds.Location, (SizeF) value);
            }
        }


        public override RectangleF Bounds {
            get {
                CheckInternalBounds();
                return internalBounds;
            }
            set {
                // A zero width or height in the new value keeps the current one. Example: (5, 5,
                // 0, 0) on a current (0, 0, 10, 10) becomes (5, 5, 10, 10), a pure move. An
                // unchanged value or an empty group returns without effect.
                RectangleF current = Bounds;
                if (value.Width == 0 && current.Width != 0)
                    value.Width = current.Width;
                if (value.Height == 0 && current.Height != 0)
                    value.Height = current.Height;
                if (value == current)
                    return;
                int count = elements.Count;
                if (count == 0)
                    return;
                RectangleF newBounds = RectangleF.Empty;
                // With the same size, every child moves by the location delta; moving from (0, 0)
                // to (5, 3) shifts each child by (5, 3). The union is rebuilt from the moved
                // children rather than by offsetting the old rectangle.
                if (value.Size == current.Size) {
                    Vector delta = (Vector) value.Location - (Vector) current.Location;
                    for (int i = 0; i < count; i++) {
                        Element element = elements[i];
                        MoveChild(element, delta);
                        if (i == 0)
                            newBounds = element.GetInternalBounds();
                        else
                            newBounds = RectangleF.Union(newBounds, element.GetInternalBounds());
                    }
                }
                else {
                    // With a new size, a ScalingTranslation maps the current rectangle onto the
                    // new one, and each child is handled by its transformation kind.
                    ScalingTranslation scaling = new ScalingTranslation(current, value);
                    for (int i = 0; i < count; i++) {
                        Element element = elements[i];
                        Transformation transformation = element.Transformation;
                        // An untransformed child has its Bounds mapped straight through the
                        // scaling.
                        if (transformation.IsIdentity) {
                            element.Bounds *= scaling;
                        }
                        else if (!transformation.IsScaled && !transformation.IsSheared && !transformation.IsRotated) {
                            FMatrix matrix = element.Matrix;
                            element.Bounds = element.Bounds * matrix * scaling * matrix.Inverse;
                        }
                        else {
                            // For a scaled, sheared or rotated child, TransformBy applies the
                            // scaling. The Offset change it causes is then put back and applied
                            // instead as a Location move through MoveChild.
                            Vector offset = element.Offset;
                            element.TransformBy((FMatrix) scaling);
                            Vector delta = element.Offset - offset;
                            element.Offset = offset;
                            MoveChild(element, delta);
                        }
                        if (i == 0)
                            newBounds = element.GetInternalBounds();
                        else
                            newBounds = RectangleF.Union(newBounds, element.GetInternalBounds());
                    }
                }
                SetInternalBounds(newBounds);
            }
        }


        /// <summary>
        /// For a child with an Absolute transformation reference, the delta is first mapped through
        /// the inverse of the child's matrix, so the move is expressed in the child's untransformed
        /// coordinates. Example: a child scaled by 2 and moved by (10, 0) gets Location + (5, 0).
        /// Other children add the delta directly.
        /// </summary>
        private void MoveChild(Element child, Vector delta) {
            if (child.TransformationReference.Type == TransformationReferenceType.Absolute) {
                FMatrix inverse = child.Matrix.Inverse;
                child.Location = child.Location + inverse.TransformVector(delta);
            }
            else {
                child.Location += delta;
            }
        }


        private void CheckInternalBounds() {
            if (!flags.InternalBounds)
                return;
            SetInternalBounds(ComputeInternalBounds());
        }


        /// <summary>
        /// Clears the stale flag first. BoundsChanged is sent to the TransformProperty only when
        /// the rectangle really differs.
        /// </summary>
        private void SetInternalBounds(RectangleF bounds) {
            flags.InternalBounds = false;
            if (bounds != internalBounds) {
                internalBounds = bounds;
                TransformProperty transformProperty = base.GetTransformProperty();
                if (transformProperty != null)
                    transformProperty.BoundsChanged();
            }
        }


        public override FMatrix GetChildToParentMatrix() {
            return Matrix;
        }


        protected override Element CloneCore() {
            return new Group(this);
        }


        /// <summary>
        /// Requires a Parent. It bakes the transformation into the children first, so they keep
        /// their placement outside the group. It then copies the child list before inserting, so
        /// the loop does not depend on Elements while the parent's list changes. Inserting with
        /// index++ keeps the children in order at the group's position.
        /// </summary>
        public void UnGroup() {
            Check.Operation(Parent != null, "UnGroup will not operate on a Group with a null Parent");
            ApplyTransformation();
            ArrayList children = new ArrayList(Elements);
            int index = Parent.Elements.IndexOf(this);
            foreach (Element element in children)
                Parent.Elements.Insert(index++, element);
        }


        /// <summary>
        /// Returns false and changes nothing when the group is untransformed. Otherwise each child
        /// takes the group's matrix relative to this group, and the group's own transformation is
        /// reset.
        /// </summary>
        public bool ApplyTransformation() {
            if (!IsTransformed)
                return false;
            FMatrix matrix = Matrix;
            foreach (Element element in Elements)
                element.TransformByRelativeMatrixFixedOffset(matrix, this);
            ResetTransformation();
            return true;
        }


        internal override void Changed(ChangeType type) {
            TransformProperty transformProperty = null;
            // A child bounds or shape change is raised to a Bounds change when the
            // TransformProperty uses a reference point.
            if (type == ChangeType.ChildBounds || type == ChangeType.ChildShape) {
                transformProperty = base.GetTransformProperty();
                if (transformProperty != null && transformProperty.ReferencePointUsed)
                    type = ChangeType.Bounds;
            }
            // The InternalBounds flag is compared before and after CompositeChanged. When it
            // flips, the TransformProperty is told the bounds changed, reusing the lookup if one
            // was already made.
            bool internalBoundsBefore = flags.InternalBounds;
            ChangeType parentType;
            bool addToPrepareDrawList, addToDisplayUpdateList;
            if (flags.CompositeChanged(type, out parentType, out addToPrepareDrawList, out addToDisplayUpdateList) && parent != null)
                parent.ChildChanged(this, parentType, addToPrepareDrawList);
            if (internalBoundsBefore != flags.InternalBounds) {
                if (transformProperty == null)
                    transformProperty = base.GetTransformProperty();
                if (transformProperty != null)
                    transformProperty.BoundsChanged();
            }
        }


        internal sealed override void PrepareDraw(DrawContext context) {
            // The flags pushed here combine the group's flags with those of its ancestors.
            // Clearing PrepareDrawListProperty before BeginPrepareDraw keeps a list left by an
            // earlier element from being read here.
            ElementFlags prepareFlags = context.PushCompositePrepareDrawFlags(flags);
            context.PrepareDrawListProperty = null;
            BeginPrepareDraw(context);
            try {
                PrepareDrawListProperty list = context.PrepareDrawListProperty;
                // Without prepare actions, listed children only have their prepare flags cleared;
                // the finally block still pops the flags.
                if (!prepareFlags.PrepareDrawActions) {
                    if (list != null) {
                        for (int count = list.Count, i = 0; i < count; i++)
                            list[i].ClearPrepareDrawFlags();
                    }
                    return;
                }
                // PrepareDrawAll visits every child; otherwise only the children in the prepare
                // list are visited.
                if (prepareFlags.PrepareDrawAll) {
                    foreach (Element element in elements)
                        element.PrepareDraw(context);
                }
                else if (list != null) {
                    for (int count = list.Count, i = 0; i < count; i++)
                        list[i].PrepareDraw(context);
                }
                // The pixel bounds of deleted children are added to the top buffer's erase region.
                if (list != null && !list.DeletedPixelBoundsIsEmpty)
                    context.TopBufferProperty.UnionEraseRegion(list.DeletedPixelBounds);
            }
            finally {
                // Runs even on an exception, so the pop always matches the push made at entry.
                EndPrepareDraw(context);
                flags.ClearCompositePrepareDrawFlags();
                context.PopFlags();
            }
        }


        /// <summary>
        /// Returns false when a child's Draw returns false or throws, and stops at the first such
        /// child.
        /// </summary>
        internal sealed override bool Draw(DrawContext context) {
            ElementFlags drawFlags = context.PushCompositeDrawFlags(flags);
            BeginDraw(context);
            bool result = true;
            try {
                bool visible = true;
                // PixelBounds pushes a fresh parent rectangle for the children to accumulate into,
                // which afterwards becomes this group's pixelBounds. Otherwise Prune skips drawing
                // when the cached pixelBounds misses the clip region.
                if (drawFlags.PixelBounds)
                    context.PushParentPixelBounds();
                else if (drawFlags.Prune)
                    visible = context.IntersectsClipRegion(pixelBounds);
                if (drawFlags.Draw && visible || drawFlags.PixelBounds) {
                    int count = elements.Count;
                    try {
                        for (int i = 0; i < count; i++) {
                            if (!elements[i].Draw(context)) {
                                result = false;
                                break;
                            }
                        }
                    }
                    catch {
                        result = false;
                    }
                }
                else if (flags.DrawActions) {
                    for (int count = elements.Count, i = 0; i < count; i++)
                        elements[i].ClearDrawFlags();
                }
                if (drawFlags.PixelBounds)
                    pixelBounds = context.ParentPixelBounds;
            }
            finally {
                if (drawFlags.PixelBounds)
                    context.PopParentPixelBounds();
                // After the pop, the group's pixelBounds is added to the enclosing parent's bounds
                // when that is requested.
                if (drawFlags.ParentPixelBounds)
                    context.UnionParentPixelBounds(pixelBounds);
                EndDraw(context);
                flags.ClearCompositeDrawFlags();
                context.PopFlags();
            }
            return result;
        }

	}
}
