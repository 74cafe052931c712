/*
 * Collection editor for StyleCollection that hands the editing dialog Clone() results instead of
 * the stored styles.
 */
using TorraNor.Drawing;
using System.ComponentModel.Design;

namespace TorraNor.Drawing.Styles.Design
{
	public class StyleCollectionEditor : CollectionEditor
	{
		public StyleCollectionEditor(System.Type type)
			: base(type)
		{
		}

		private static object[] empty = new object[0];

		protected override object[] GetItems(object editValue)
		{
			StyleCollection value = editValue as StyleCollection;
			if (value == null || value.Count == 0)
			{
				// A null or empty collection gets a single shared empty array.
				return empty;
			}
			Style[] styles = new Style[value.Count];
			for (int c = 0; c < value.Count; c++)
			{
				styles[c] = value[c].Clone();
			}
			return styles;
		}
	}
}
