/*
 * Value describing what a hit test found: a hit type and, for grab-handle hits, which handle.
 * Predefined instances cover each hit type, and each of the eight handles uses the GrabHandle type
 * with its own handle. Equality compares both fields.
 */
namespace TorraNor.Drawing.Design {
    using System;

    internal struct HitResult {
        
        public static readonly HitResult SelectionFrame = new HitResult(HitType.SelectionFrame) ;
        public static readonly HitResult None = new HitResult(HitType.None) ;
        public static readonly HitResult Element = new HitResult(HitType.Element) ;
        public static readonly HitResult Vertex = new HitResult(HitType.Vertex) ;
        public static readonly HitResult RotationAdornment = new HitResult(HitType.RotationAdornment) ;
        public static readonly HitResult ShearAdornment = new HitResult(HitType.ShearAdornment) ;
        public static readonly HitResult HandleLeftTop = new HitResult(GrabHandle.LeftTop) ;
        public static readonly HitResult HandleCenterTop = new HitResult(GrabHandle.CenterTop) ;
        public static readonly HitResult HandleRightTop = new HitResult(GrabHandle.RightTop) ;
        public static readonly HitResult HandleLeftCenter = new HitResult(GrabHandle.LeftCenter) ;
        public static readonly HitResult HandleRightCenter = new HitResult(GrabHandle.RightCenter) ;
        public static readonly HitResult HandleLeftBottom = new HitResult(GrabHandle.LeftBottom) ;
        public static readonly HitResult HandleCenterBottom = new HitResult(GrabHandle.CenterBottom) ;
        public static readonly HitResult HandleRightBottom = new HitResult(GrabHandle.RightBottom) ;
        public static readonly HitResult HandlePoint = new HitResult(HitType.HandlePoint);

        private HitType type;
        private GrabHandle handle;
        
        /// <summary>
        /// Non-handle results carry GrabHandle.None, so they never equal any of the handle results.
        /// </summary>
        private HitResult(HitType type) {
            this.type = type ;
            this.handle = GrabHandle.None ;
        }

        private HitResult(GrabHandle handle) {
            this.type = HitType.GrabHandle ;
            this.handle = handle ;
        }

        public HitType Type {
            get {
                return type ;
            }
        }

        public GrabHandle Handle {
            get {
                return handle ;
            }
        }

        public static bool operator == (HitResult left, HitResult right) {
            return left.type == right.type && left.handle == right.handle ;
        }

        public static bool operator != (HitResult left, HitResult right) {
            return !(left == right) ;
        }

        /// <summary>
        /// Boxed values of other types are not equal. A boxed HitResult is compared field by field
        /// through the == operator.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is HitResult))
                return false ;
            HitResult hr = (HitResult)obj ;
            return this == hr ;
        }

        /// <summary>
        /// The type goes into the high byte and the handle into the low byte: a type value of 3
        /// with a handle value of 2 gives 3 &lt;&lt; 8 | 2 = 770.
        /// </summary>
        public override int GetHashCode() {
            return ((byte)type << 8) | (byte)handle ;
        }
    }
}
