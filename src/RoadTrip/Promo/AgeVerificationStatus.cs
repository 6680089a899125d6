/*
 * Age verification result: Unknown by default, then Pass or Fail.
 */
namespace RoadTrip.Promo
{
    public enum AgeVerificationStatus
    {
        Unknown,
        Pass,
        Fail
    }
}
