using UnityEngine;


namespace PelneTra
{
    /// <summary>
    /// One finger on the screen, from the frame it begins until it ends or is cancelled.
    /// The TouchDispatcher keeps updating the same object for as long as the finger is down.
    /// </summary>
    public class Touch : ITouch
    {
        public TouchPhase Phase { get; internal set; }
        public Vector2 Position { get; private set; }
        public Vector2 PreviousPosition { get; private set; }
        public Vector2 InitialPosition { get; private set; }

        /// <summary>
        /// How far the finger has travelled since it began, in pixels.
        /// </summary>
        public float DistanceMovedInPixels { get; private set; }

        public bool IsCancelledOrEnded
        {
            get { return Phase == TouchPhase.Ended || Phase == TouchPhase.Cancelled; }
        }

        internal Touch(Vector2 position)
        {
            Phase = TouchPhase.Began;
            Position = PreviousPosition = InitialPosition = position;
        }

        internal void Update(Vector2 position, TouchPhase phase)
        {
            PreviousPosition = Position;
            Position = position;
            DistanceMovedInPixels += Vector2.Distance(PreviousPosition, Position);
            Phase = phase;
        }
    }
}
