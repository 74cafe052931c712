using System;

namespace TorraNor.Drawing {

    internal class ElementFlagsStack {
        
		private ElementFlags[] array;
		private int size;

         
		public ElementFlagsStack() {
			array = new ElementFlags[16];
		}
		
      
        public ElementFlags Top {
            get {
                if (size > 0)
                    return array[size - 1];
                else
                    return ElementFlags.Empty;
            }
        }
		

      
        public int Count {
            get {
                return size;
            }
        }
		
	
        public ElementFlags PushCompositePrepareDraw(ElementFlags f) {
            ElementFlags r = f.CombineCompositePrepareDraw(Top);
            Push(r);
            return r;
        }
		
	
        public ElementFlags PushCompositeDraw(ElementFlags f) {
            ElementFlags r = f.CombineCompositeDraw(Top);
            Push(r);
            return r;
        }
		
	
        public void PushDisableErase() {
            Push(ElementFlags.DisableErase);
        }
		
	
        public void PushForcePruneDraw() {
            Push(ElementFlags.ForcePruneDraw);
        }
		
		
        private void Push(ElementFlags f) {
            if (size == array.Length) {
                ElementFlags[] temp = new ElementFlags[2 * array.Length];
                Array.Copy(array, 0, temp, 0, size);
                array = temp;
            }
            array[size++] = f;
        }
		
		
        public void Pop() {
            array[--size] = ElementFlags.Empty;
        }
		
        
        public void Clear() {
            Array.Clear(array, 0, size);
            size = 0;
        }

	}
	
}
