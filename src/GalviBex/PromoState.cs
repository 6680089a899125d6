/*
 * Promo status values; Unknown is the zero value and so the default.
 */
namespace GalviBex
{
    public enum PromoState
    {
        Unknown,
        Loading,
        Complete,
        Error
    }
}
