namespace PelneTra
{
    /// <summary>
    /// A component beside a TouchArea that hears of the touches the area takes.
    /// </summary>
    public interface ITouchAreaObserver
    {
        void OnTouchDown(TouchArea touchArea, Touch touch);
        void OnTouchUp(TouchArea touchArea, Touch touch);
        void OnTouchEnter(TouchArea touchArea, Touch touch);
        void OnTouchExit(TouchArea touchArea, Touch touch);
        void OnTouchCancelled(TouchArea touchArea, Touch touch);
    }
}
