/*
 * Keeps a growable stack of ElementFlags for the drawing passes. The two composite push methods
 * merge the given flags with the current top, so each entry carries what it inherits from the
 * levels below it. The other two pushes store fixed flags. Each push is paired with a Pop.
 */
using System;

namespace TorraNor.Drawing {

    internal class ElementFlagsStack {
        
		private ElementFlags[] array;
		private int size;

         
		public ElementFlagsStack() {
			array = new ElementFlags[16];
		}
		
      
        /// <summary>
        /// An empty stack reports ElementFlags.Empty, so the first composite push combines against
        /// Empty.
        /// </summary>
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
		
	
        public ElementFlags PushCompositePrepareDraw(ElementFlags flags) {
            ElementFlags combined = flags.CombineCompositePrepareDraw(Top);
            Push(combined);
            return combined;
        }
		
	
        public ElementFlags PushCompositeDraw(ElementFlags flags) {
            ElementFlags combined = flags.CombineCompositeDraw(Top);
            Push(combined);
            return combined;
        }
		
	
        public void PushDisableErase() {
            Push(ElementFlags.DisableErase);
        }
		
	
        public void PushForcePruneDraw() {
            Push(ElementFlags.ForcePruneDraw);
        }
		
		
        /// <summary>
        /// A full array doubles in size: the seventeenth push grows 16 slots to 32 and copies the
        /// 16 stored entries first.
        /// </summary>
        private void Push(ElementFlags flags) {
            if (size == array.Length) {
                ElementFlags[] newArray = new ElementFlags[2 * array.Length];
                Array.Copy(array, 0, newArray, 0, size);
                array = newArray;
            }
            array[size++] = flags;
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
