/*
 * Spherical coordinates: a radius and the angles Theta and Phi, with no units fixed here.
 */
namespace TalveLio
{
    public struct Spherical
    {
        public float Radius;
        public float Theta;
        public float Phi;
    }
}
