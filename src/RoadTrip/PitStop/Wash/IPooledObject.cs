namespace RoadTrip.PitStop.Wash
{
    public interface IPooledObject
    {
        GameObjectPool GameObjectPool { set; }

        void Destroy();
    }
}
