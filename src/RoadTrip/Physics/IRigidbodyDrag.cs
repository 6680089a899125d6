/*
 * Extension points for RigidbodyDrag2D: hooks that limit the grab offset from the center of mass
 * and the touch position, supply a drag mass and observe drag phases, plus an offset mode enum.
 */
using UnityEngine;


namespace RoadTrip.Physics
{
    public interface IRigidbodyDragLimitOffsetFromCenterOfMass2D
    {
        Vector2 LimitOffsetFromCenterOfMass( RigidbodyDrag2D drag, Vector2 offsetFromCenterOfMass );
    }
}


namespace RoadTrip.Physics
{
    public interface IRigidbodyDragLimitTouchPosition2D
    {
        /// <summary>
        /// Takes and returns a Vector3, while the offset hook uses Vector2.
        /// </summary>
        Vector3 LimitTouchPosition( RigidbodyDrag2D drag, Vector3 touchPosition );
    }
}


namespace RoadTrip.Physics
{
    public interface IRigidbodyDragMass2D
    {
        float GetDragMass2D();
    }
}


namespace RoadTrip.Physics
{
    public interface IRigidbodyDragObserver2D
    {
        void OnDragBegan2D( RigidbodyDrag2D drag );
        void OnDragMoved2D( RigidbodyDrag2D drag );

        void OnDragEnded2D( RigidbodyDrag2D drag );
        void OnDragCancelled2D( RigidbodyDrag2D drag );
    }
}


namespace RoadTrip.Physics
{
    /// <summary>
    /// Drag offset mode; None is the zero value and the default, Touch is the alternative.
    /// </summary>
    public enum RigidbodyDragOffsetMode2D
    {
        None,
        Touch
    }
}
