/*
 * Outline placement: None by default, otherwise Outer or Inner.
 */
namespace GaldaRio
{
    public enum OutlineType
    {
        None,
        Outer,
        Inner
    }
}
