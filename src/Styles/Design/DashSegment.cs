/*
 * Holds the length of one dash and the gap after it as a mutable pair of floats.
 */
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	internal struct DashSegment {
		private float dash;
		private float space;

		public DashSegment(float dash, float space) {
			this.dash = dash;
			this.space = space;
		}
		public float Dash {
			get {
				return this.dash;
			}
			set {
				this.dash = value;
			}
		}
		public float Space {
			get {
				return this.space;
			}
			set {
				this.space = value;
			}
		}
	}
}
