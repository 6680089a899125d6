/*
 * Fill choice; None is the zero value, so a default field reads None.
 */
namespace GaldaRio
{
    public enum FillType
    {
        None,
        Fill
    }
}
