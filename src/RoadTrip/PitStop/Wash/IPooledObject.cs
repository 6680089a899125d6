/*
 * Extends TalveLio.IPooledObject and declares the same pool setter and Destroy method again, which
 * hides the base members.
 */
namespace RoadTrip.PitStop.Wash
{
    public interface IPooledObject : TalveLio.IPooledObject
    {
        TalveLio.GameObjectPool GameObjectPool { set; }

        void Destroy();
    }
}
