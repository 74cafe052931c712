/*
 * Property that owns one sub-style: it makes itself the sub-style's parent, deep-clones it when
 * the property is cloned, disposes it on Dispose, and passes the child's change notices on to its
 * element. Replacing the sub-style detaches the old one and reports a shape change.
 */
using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing.Properties {
	abstract class SubStyleProperty : PropertyBase, ISubStyleParent {
		protected SubStyle subStyle = null;

		protected SubStyleProperty() {}

		protected SubStyleProperty(SubStyle subStyle) {
			this.subStyle = subStyle;
			if (subStyle != null)
				subStyle.Parent = this;
		}

		protected SubStyleProperty(SubStyleProperty original) {
			if (original.subStyle != null) {
				this.subStyle = original.subStyle.Clone();
				subStyle.Parent = this;
			}
		}

		public override void Dispose() {
			if (subStyle != null) {
				subStyle.Dispose();
				subStyle = null;
			}
		}

		protected void SetSubStyle(SubStyle value) {
			// Setting the same instance again changes nothing and sends no change notice.
			if (value == subStyle)
				return;
			if (subStyle != null)
				subStyle.Parent = null;
			subStyle = value;
			if (subStyle != null)
				subStyle.Parent = this;
			// Goes through PropertyBase.Changed, so the property must already have a parent
			// element.
			Changed(ChangeType.Shape);
		}

		public override void Reset() {
			if (subStyle != null)
				subStyle.Reset();
		}

		void Styles.ISubStyleParent.ChildChanged(SubStyle child, ChangeType type) {
			this.Changed(type);
		}

		void Styles.ISubStyleParent.ReleaseChild(SubStyle child) {
			// When the child releases itself, the reference is cleared without disposing the
			// child, and a shape change is reported.
			subStyle = null;
			Changed(ChangeType.Shape);
		}
	}
}
