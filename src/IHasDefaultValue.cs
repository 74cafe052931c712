/*
 * Contract exposing one read-only flag: whether the object holds its default.
 */
namespace TorraNor.Drawing
{
    public interface IHasDefaultValue
    {
        bool IsDefault { get; }
    }
}
