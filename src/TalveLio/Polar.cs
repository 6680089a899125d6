/*
 * Polar coordinates: a radius and an angle Theta, with no units fixed here.
 */
namespace TalveLio
{
    public struct Polar
    {
        public float Radius;
        public float Theta;
    }
}
