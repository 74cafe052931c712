/*
 * Keeps a stack of reusable GDI+ Matrix objects. Push returns the slot's existing Matrix or
 * creates one, and Pop resets it to identity instead of disposing it.
 */
using System;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing {

    internal class MatrixStack {
        
		private Matrix[] array;
		private int size;

         
		public MatrixStack() {
			array = new Matrix[16];
		}
		
      
        public Matrix Top {
            get {
                return array[size - 1];
            }
        }
		
      
        public int Count {
            get {
                return size;
            }
        }
		
		
        public Matrix Push() {
            if (size == array.Length) {
                Matrix[] larger = new Matrix[2 * array.Length];
                Array.Copy(array, 0, larger, 0, size);
                array = larger;
            }
            // A slot keeps its Matrix after Pop, so repeated pushes reuse the same instances. The
            // returned Matrix belongs to the stack.
            Matrix m = array[size];
            if (m == null) {
                m = new Matrix();
                array[size] = m;
            }
            size++;
            return m;
        }
		
		
        public void Pop() {
            array[--size].Reset();
        }
		
        
        public void Clear() {
            while (size > 0)
                Pop();
        }

	}
	
}
