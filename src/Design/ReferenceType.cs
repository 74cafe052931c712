/*
 * Four reference kinds; Center is zero, so it is the default.
 */
namespace TorraNor.Drawing.Design
{
	internal enum ReferenceType
	{
		Center,
		PrimarySelection,
		Absolute,
		Element,
	}
}
