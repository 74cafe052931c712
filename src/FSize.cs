/*
 * Holds a width and height as floats that convert implicitly to and from SizeF and from Size, so
 * the types can be mixed freely. It is serializable and uses FSizeConverter for designer
 * conversion. Equality compares both floats exactly, and Empty and IsEmpty both mean that both are
 * zero.
 */
using System;
using System.Drawing;
using TorraNor.Drawing.Design;
using System.ComponentModel;

namespace TorraNor.Drawing {
	// Drawing.FSize is a replacement for Drawing.SizeF.
	// It is structurally and functionally identical.
	
	[Serializable()]
	[TypeConverter(typeof(FSizeConverter))]
	public struct FSize {
		
        public static readonly FSize Empty = new FSize(0F, 0F);
        
        private float width;
        private float height;
		

        /// <summary>
        /// Narrowing to float rounds, and a value beyond float range becomes infinity.
        /// </summary>
        public FSize(double width, double height) {
            this.width = (float) width;
            this.height = (float) height;
        }

 
		public FSize(float width, float height) {
            this.width = width;
            this.height = height;
        }
		
		
        public FSize(SizeF size) {
            width = size.Width;
            height = size.Height;
        }
		
		
        public FSize(Size size) {
            width = size.Width;
            height = size.Height;
        }
		
		
        public FSize(RectangleF r) {
            width = r.Width;
            height = r.Height;
        }
		
		
		public float Width {
            get {
                return width;
            }
            set {
                width = value;
            }
        }
		
		
		public float Height {
            get {
                return height;
            }
            set {
                height = value;
            }
        }
		
		
		/// <summary>
		/// Hidden from property browsers because it is derived from Width and Height.
		/// </summary>
		[Browsable(false)]
        public bool IsEmpty {
            get {
                return width == 0 && height == 0;
            }
        }
		

        public override bool Equals(object obj) {
            return obj is FSize && this == (FSize) obj;
        }
		
		
        /// <summary>
        /// The XOR means FSize(2, 3) and FSize(3, 2) share a hash; Equals still tells them apart.
        /// </summary>
        public override int GetHashCode() {
            return width.GetHashCode() ^ height.GetHashCode();
        }
		

        public static bool operator ==(FSize left, FSize right) {
            return left.width == right.width
                && left.height == right.height;
        }
		
		
        public static bool operator !=(FSize left, FSize right) {
            return !(left == right);
        }
		
		
        public override string ToString() {
            return string.Format("{{Width = {0}, Height = {1}}}", width, height);
        }
		
		
		public static implicit operator FSize(Size size) {
            return new FSize(size);
        }
		

        /// <summary>
        /// SizeF converts both ways without loss, but there is no conversion back to the integer
        /// Size type.
        /// </summary>
        public static implicit operator SizeF(FSize size) {
            return new SizeF(size.width, size.height);
        }
		
		
        public static implicit operator FSize(SizeF size) {
            return new FSize(size);
        }
		
		
        /// <summary>
        /// The product is computed in double and then narrowed by the double constructor. Example:
        /// (3, 4) * 0.5 gives (1.5, 2).
        /// </summary>
        public static FSize operator *(FSize left, double right) {
            return new FSize(left.width * right, left.height * right);
        }
		
		
        public static FSize operator *(double left, FSize right) {
            return new FSize(left * right.width, left * right.height);
        }
		
		
        /// <summary>
        /// Dividing by zero yields infinities, or NaN for a zero component, rather than throwing.
        /// </summary>
        public static FSize operator /(FSize left, double right) {
            return new FSize(left.width / right, left.height / right);
        }
		
	}
	
}
