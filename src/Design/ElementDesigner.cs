using System;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Designer for Elements. It shadows Name and TransformationReference so that changes made in
	/// the designer keep the element in place and are reported to the change service.
	/// </summary>
	public class ElementDesigner : ComponentDesigner
	{
		protected IDesignerHost DesignerHost
		{
			get
			{
				return GetService(typeof(IDesignerHost)) as IDesignerHost;
			}
		}

		protected ISelectionService SelectionService
		{
			get
			{
				return GetService(typeof(ISelectionService)) as ISelectionService;
			}
		}

		protected IComponentChangeService componentChangeService = null;

		/// <summary>
		/// Returns None when any ancestor group applies a relative rotation, scale or shear,
		/// because moving or sizing through such a transform is not supported. Offset-only and
		/// Absolute-reference parents still allow all operations.
		/// </summary>
		internal static DesignerOperations AllowedOperations(Element e)
		{
			if (e == null) // virtual component for picture
				return DesignerOperations.All;

			// Keep track of operations permissions for adornments.
			// This is necessary because the changes that would be
			// necessary for the changes in offset/location to be
			// made to a transformed element would be very difficult.
			// If all permissions are denied, adornments will not be presented at all.

			// Check only parents. Element itself will notify its own transformations.
			Group parent = e.Parent as Group;
			while (parent != null)
			{
				Transformation parentTransformation = parent.Transformation;
				TransformationReference parentReference = parent.TransformationReference;

				// if identity, no transformation done, so move/size ok
				if (!parentTransformation.IsIdentity && parentReference.Type != TransformationReferenceType.Absolute)
				{
					if (parentTransformation.IsRotated || parentTransformation.IsScaled || parentTransformation.IsSheared)
						return DesignerOperations.None;
					// otherwise, Offset transformations are ok, and nothing should change
				}

				parent = parent.Parent as Group;
			}

			return DesignerOperations.All;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			// Cached once; the Raise helpers use it only while the host is in a transaction.
			this.componentChangeService = ((IComponentChangeService)(this.GetService(typeof(IComponentChangeService))));
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected override void PreFilterProperties(System.Collections.IDictionary properties)
		{
			base.PreFilterProperties(properties);

			// Name should appear in "Design" property category even though it's a members property.
			properties["Name"] = TypeDescriptor.CreateProperty(typeof(ElementDesigner), "Name", typeof(String), new Attribute[0]);

			// Re-creating the descriptor on the designer makes the property grid call the
			// designer's setter, which converts the reference point and compensates Location.
			properties["TransformationReference"] =
				TypeDescriptor.CreateProperty(typeof(ElementDesigner), 
						(PropertyDescriptor) properties["TransformationReference"]);

			// set RawTransformationReference attributes to NotBrowsable and -Content,
			// but keep in property list, since removing it some other way will confuse property browser
			properties["RawTransformationReference"] =
				TypeDescriptor.CreateProperty(typeof(ElementDesigner), "RawTransformationReference", typeof(TransformationReference), 
				DesignerSerializationVisibilityAttribute.Visible, BrowsableAttribute.No);
		}

		internal Element Element
		{
			get
			{
				return (Element) base.Component;
			}
		}

		protected Picture RootPicture
		{
			get
			{
				return DesignerHost.RootComponent as Picture;
			}
		}

		/// <summary>
		/// Name of the element; serialized only when the root designer serializes names.
		/// </summary>
		[Browsable(false)]
		public string Name
		{
			get
			{
				return Element.Name;
			}
			set
			{
				Element.Name = value;
			}
		}

		private bool ShouldSerializeName()
		{
			IDesignerHost host = DesignerHost;
			if (host == null)
				return false;

			RootDesigner designer = host.GetDesigner(host.RootComponent) as RootDesigner;
			if (designer == null)
				return false;

			return (designer.SerializeNames && Name != ""); // otherwise remove default name
		}

		public virtual Vector Location
		{
			get
			{
				return Element.Location;
			}
			set
			{
				// Events are raised only on an actual change, and only while a transaction is
				// open.
				if (Element.Location != value)
				{
					RaiseComponentChanging("Location");

					Vector oldValue = Element.Location;
					Element.Location = value;

					RaiseComponentChanged("Location", oldValue, value);
				}
			}
		}

		public TransformationReference TransformationReference
		{
			get
			{
				return Element.TransformationReference;
			}
			set
			{
				// While loading, both the reference and Location come from serialized values, so
				// converting between them would shift the element.
				if (DesignerHost.Loading) // avoid messing up Location property
				{
					Element.TransformationReference = value;
					return;
				}

				if (value == Element.TransformationReference)
					return;

				// Somewhat lengthy, but simple operation:
				// if new absolute from relative, new location is same as bounds (size same)
				// if new relative from absolute, calculate relative bounds, and get
				// proportional distance from relative top left point

				// Actual origin (relative center or custom point) remains constant.
				// Location is always relative to picture/containing group.

				if (value.Type == TransformationReferenceType.Relative &&
					Element.TransformationReference.Type != TransformationReferenceType.Relative)
				{
					TransformationReference reference = Element.TransformationReference;
					RectangleF relative = Element.Bounds;
					// Example: bounds (10, 10, 100, 50) with an absolute point (60, 35) give a
					// distance of (50, 25), which becomes the relative point (0.5, 0.5).
					Vector distance = reference.Location - relative.Location;

					// location is NaN if width (or height) is 0: location is out of bounds (fine)
					value.Location = distance / new Scaling(relative.Width, relative.Height);
				}

				if (value.Type == TransformationReferenceType.Absolute &&
					Element.TransformationReference.Type == TransformationReferenceType.Relative)
				{
					TransformationReference reference = Element.TransformationReference;
					RectangleF relative = Element.Bounds;
					// Inverse of the branch above: with the same bounds, the relative point (0.5,
					// 0.5) becomes (60, 35).
					value.Location = relative.Location + new Vector(relative.Width * reference.Location.X,
						relative.Height * reference.Location.Y);
				}

				// An open transaction already groups the change, so a nested one is created only
				// when none is open.
				if (DesignerHost.InTransaction)
					ChangeReferenceAndLocation(value);
				else
				{
					using (DesignerTransaction t = CreateTransaction("Change TransformationReference"))
					{
						RaiseComponentChanging("TransformationReference");
						ChangeReferenceAndLocation(value);
						RaiseComponentChanged("TransformationReference");
						t.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Sets the reference and then moves Location by the change in the transformed reference
		/// point, so the element stays where it is drawn on screen.
		/// </summary>
		private void ChangeReferenceAndLocation(TransformationReference value)
		{
			Transformation transformation = Element.Transformation;

			// check if there are any transformations at all - if not, don't adjust the Location.
			// Offset transformations are supported.
			if (transformation.IsIdentity || (!transformation.IsRotated && !transformation.IsScaled && !transformation.IsSheared))
			{
				Element.TransformationReference = value;
				return;
			}

			// calculate original transformed point location
			Vector oldPoint = Element.Matrix.TransformPoint(Element.Location);

			// Element.Matrix depends on the reference, so it must be set between the two
			// TransformPoint calls.
			Element.TransformationReference = value; // must set here - affects calculation below

			// calculate new transformed point location
			Vector newPoint = Element.Matrix.TransformPoint(Element.Location);
			Vector diff = newPoint - oldPoint;

			if (!diff.IsEmpty)
				Element.ChangeRelativeLocation(-diff, Element.Parent);
		}

		private bool ShouldSerializeTransformationReference()
		{
			return Element.ShouldSerializeTransformationReference();
		}

		/// <summary>
		/// Used by <see cref="TransformationReference"/>.
		/// </summary>
		internal void ResetTransformationReference()
		{
			// Unlike ResetRawTransformationReference, this compensates Location so the element
			// does not move.
			ChangeReferenceAndLocation(TorraNor.Drawing.TransformationReference.Center);
		}

		/// <summary>
		/// Do not localize.
		/// </summary>
		public TransformationReference RawTransformationReference
		{
			get
			{
				return Element.TransformationReference;
			}
			set
			{
				Element.TransformationReference = value;
			}
		}

		private bool ShouldSerializeRawTransformationReference()
		{
			return false;
		}

		internal void ResetRawTransformationReference()
		{
			Element.TransformationReference = TorraNor.Drawing.TransformationReference.Center;
		}

		#region Relative Bounds methods

		// note that relative bounds include all parent transformations
		internal virtual RectangleF RelativeBounds
		{
			get
			{
				return Element.GetRelativeBounds(RootPicture);
			}
			set
			{
				// The old bounds, size, transform and reference are captured before
				// SetRelativeBounds so that only the properties that actually changed are reported
				// afterwards.
				RectangleF oldBounds = Element.GetRelativeBounds(RootPicture);
				if (value == oldBounds)
					return;

				Vector oldLocation = Element.Location;
				FSize oldSize = Element.Size;
				Transformation oldTransformation = Element.Transformation;
				TransformationReference oldReference = Element.TransformationReference;

				RaiseComponentChanging();
				Element.SetRelativeBounds(value, RootPicture);

				if (oldSize != Element.Size)
					RaiseComponentChanged("Size");

				// scaling needs to be broadcast afterwards too, to render updated offsets
				if (oldTransformation.Scaling != Element.Scaling)
					RaiseComponentChanged("Scaling");

				if (oldTransformation.Shearing != Element.Shearing)
					RaiseComponentChanged("Shearing");

				if (oldTransformation.Rotation != Element.Rotation)
					RaiseComponentChanged("Rotation");

				// An Absolute reference point is fixed in element space, so a change of transform
				// would shift the element; the point is moved by the inverse-transformed offset
				// change to compensate.
				if (oldReference.Type == TransformationReferenceType.Absolute &&
					oldTransformation != Element.Transformation)
				{
					// location will shift after transform - adjust TransformationReference
					FMatrix matrix = Element.Matrix;
					matrix = matrix.Inverse;
					Vector newTransformedOffset = matrix.TransformVector(Element.Offset - oldTransformation.Offset);
					TransformationReference newReference = TorraNor.Drawing.TransformationReference.CreateAbsolute(oldReference.Location - newTransformedOffset);

					if (newReference != oldReference) // ok (otherwise tr is same, offset diff is 0)
					{
						ChangeReferenceAndLocation(newReference);
						RaiseComponentChanged("RawTransformationReference");
					}
				}

				// Location and Offset are reported last because the reference adjustment above can
				// change them again.
				if (oldLocation != Element.Location)
					RaiseComponentChanged("Location");

				if (oldTransformation.Offset != Element.Offset)
					RaiseComponentChanged("Offset");
			}
		}

		// delta is not transformed
		internal virtual void ChangeTransformedLocation(Vector delta)
		{
			// The delta is applied in the parent's space as given; no transform is applied to it.
			Element.ChangeRelativeLocation(delta, Element.Parent);
		}
		#endregion Relative Bounds methods
		#region serialization stuff

		protected void RaiseComponentChanging()
		{
			RaiseComponentChanging(Element);
		}

		protected void RaiseComponentChanging(string propertyName)
		{
			RaiseComponentChanging(Element, propertyName);
		}

		protected void RaiseComponentChanging(IComponent component, string propertyName)
		{
			// Outside a transaction, change notifications are not raised at all; this applies to
			// every Raise helper below.
			if (DesignerHost.InTransaction)
				componentChangeService.OnComponentChanging(component, TypeDescriptor.GetProperties(component)[propertyName]);
		}

		protected void RaiseComponentChanging(IComponent component)
		{
			if (DesignerHost.InTransaction)
				componentChangeService.OnComponentChanging(component, null);
		}

		protected void RaiseComponentChanged(string propertyName)
		{
			RaiseComponentChanged(Element, propertyName);
		}

		protected void RaiseComponentChanged(IComponent component, string propertyName)
		{
			if (DesignerHost.InTransaction)
				componentChangeService.OnComponentChanged(component, TypeDescriptor.GetProperties(component)[propertyName], null, null);
		}

		protected void RaiseComponentChanged(IComponent component)
		{
			if (DesignerHost.InTransaction)
				componentChangeService.OnComponentChanged(component, null, null, null);
		}

		/// <summary>
		/// Used to raise shadow property changes (such as Offset)
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		protected void RaiseComponentChanged(string propertyName, object oldValue, object newValue)
		{
			if (DesignerHost.InTransaction)
				componentChangeService.OnComponentChanged(base.Component, TypeDescriptor.GetProperties(base.Component)[propertyName], oldValue, newValue);
		}

		protected DesignerTransaction CreateTransaction(string description)
		{
			return DesignerHost.CreateTransaction(description);
		}
		#endregion serialization stuff
	}
}
