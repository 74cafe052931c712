/*
 * Supplies the placeholder text for unset values; the private constructor prevents instances.
 */
namespace TorraNor.Drawing.Design {
	public class Strings {
		internal static string DefaultString {
			get { return "(not set)"; }
		}

		Strings() {}
	}
}
