namespace PelneTra
{
    public interface ISingleTouchObserver
    {
        /// <summary>
        /// Offered each new touch; return true to receive its moves, end and cancel.
        /// </summary>
        bool OnTouchBegan(Touch touch);
        void OnTouchMoved(Touch touch);
        void OnTouchEnded(Touch touch);
        void OnTouchCancelled(Touch touch);
    }
}
