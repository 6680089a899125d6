namespace RoadTrip.Map
{
    /// <summary>
    /// What a host on the map does; each state plays the host's animator of the same name.
    /// </summary>
    public enum HostState
    {
        Hidden,
        Appear,
        Idle,
        Selected
    }
}
