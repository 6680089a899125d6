using PelneTra;
using UnityEngine;
using Touch = PelneTra.Touch;


namespace RoadTrip.Physics
{
    /// <summary>
    /// Lets a finger pick up a 2D body and drag it around. A touch that lands on one of the body's
    /// colliders takes hold of it at a grab point, and each physics step a force pulls the grab point
    /// toward the finger. The observers on the same GameObject hear when the drag begins, moves, ends
    /// or is cancelled; the limit components on it may clamp the grab point and the finger's position.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class RigidbodyDrag2D : MonoBehaviour, ISingleTouchObserver
    {
        #region Exposed Properties
        /// <summary>
        /// The priority at which the drag is offered new touches.
        /// </summary>
        [SerializeField] protected int m_Priority = 1;

        /// <summary>
        /// The share of the distance to the finger that the grab point closes each physics step.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField] protected float m_Response = 0.5f;

        /// <summary>
        /// Where the body is held: at its centre of mass, or where the finger touched it.
        /// </summary>
        [SerializeField] protected RigidbodyDragOffsetMode2D m_OffsetMode = RigidbodyDragOffsetMode2D.Touch;

        /// <summary>
        /// The camera that touches are projected through; the main camera if none is set.
        /// </summary>
        [SerializeField] protected Camera m_Camera;
        #endregion

        #region Member Variables
        private Transform m_Transform;
        private Rigidbody2D m_Rigidbody;
        #endregion

        #region Public Properties
        public bool IsDragging { get; private set; }

        /// <summary>
        /// The touch holding the body, null when it is not held.
        /// </summary>
        public Touch Touch { get; private set; }

        /// <summary>
        /// The grab point, in the body's local space.
        /// </summary>
        public Vector3 Offset { get; protected set; }

        public Camera Camera
        {
            get
            {
                if (!m_Camera)
                {
                    m_Camera = Camera.main;
                }
                return m_Camera;
            }
        }

        public Transform Transform
        {
            get
            {
                if (!m_Transform)
                {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }
        #endregion

        #region Private Properties
        private Rigidbody2D Rigidbody
        {
            get
            {
                if (!m_Rigidbody)
                {
                    m_Rigidbody = GetComponent<Rigidbody2D>();
                }
                return m_Rigidbody;
            }
        }

        private float DragMass
        {
            get
            {
                IRigidbodyDragMass2D dragMass = GetComponent<IRigidbodyDragMass2D>();
                return dragMass != null ? dragMass.GetDragMass2D() : Rigidbody.mass;
            }
        }
        #endregion

        #region MonoBehaviour Methods
        protected virtual void Reset()
        {
            m_Priority = 1;
            m_Response = 0.5f;
            m_OffsetMode = RigidbodyDragOffsetMode2D.Touch;
        }

        protected void OnEnable()
        {
            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Add(this, m_Priority, true);
            }
        }

        protected void OnDisable()
        {
            Cancel();

            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Remove(this);
            }
        }

        protected virtual void FixedUpdate()
        {
            if (!IsDragging)
            {
                return;
            }

            Vector3 touchPosition = ScreenToWorld(Touch.Position);
            foreach (IRigidbodyDragLimitTouchPosition2D limit in GetComponents<IRigidbodyDragLimitTouchPosition2D>())
            {
                touchPosition = limit.LimitTouchPosition(this, touchPosition);
            }

            // PD controller: close a share of the distance this step, against the body's own velocity.
            Vector3 grabPoint = Transform.TransformPoint(Offset);
            Vector2 desiredVelocity = (Vector2)(touchPosition - grabPoint) * m_Response / Time.fixedDeltaTime;
            Vector2 desiredAcceleration = (desiredVelocity - Rigidbody.velocity) / Time.fixedDeltaTime;
            Rigidbody.AddForceAtPosition(DragMass * desiredAcceleration, grabPoint);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Lets go of the body, as if the touch holding it had been cancelled.
        /// </summary>
        public void Cancel()
        {
            if (IsDragging)
            {
                OnTouchCancelled(Touch);
            }
        }
        #endregion

        #region ISingleTouchObserver Methods
        /// <summary>
        /// Takes hold of the body if it is free and the touch lands on one of its colliders.
        /// </summary>
        public virtual bool OnTouchBegan(Touch touch)
        {
            if (!isActiveAndEnabled || IsDragging)
            {
                return false;
            }

            Vector3 touchPosition = ScreenToWorld(touch.Position);
            foreach (Collider2D collider in GetComponentsInChildren<Collider2D>())
            {
                if (collider.OverlapPoint(touchPosition))
                {
                    Touch = touch;
                    IsDragging = true;
                    Offset = Transform.InverseTransformPoint(GetGrabPoint(touchPosition));
                    foreach (IRigidbodyDragObserver2D observer in GetComponents<IRigidbodyDragObserver2D>())
                    {
                        observer.OnDragBegan2D(this);
                    }
                    return true;
                }
            }
            return false;
        }

        public virtual void OnTouchMoved(Touch touch)
        {
            if (IsDragging && touch == Touch)
            {
                foreach (IRigidbodyDragObserver2D observer in GetComponents<IRigidbodyDragObserver2D>())
                {
                    observer.OnDragMoved2D(this);
                }
            }
        }

        public virtual void OnTouchEnded(Touch touch)
        {
            if (IsDragging && touch == Touch)
            {
                LetGo(false);
            }
        }

        public virtual void OnTouchCancelled(Touch touch)
        {
            if (IsDragging && touch == Touch)
            {
                LetGo(true);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Where the body is held in the world: its centre of mass, or the touched point brought
        /// within the limits of the centre of mass.
        /// </summary>
        private Vector3 GetGrabPoint(Vector3 touchPosition)
        {
            Vector2 centerOfMass = Rigidbody.worldCenterOfMass;
            Vector2 offsetFromCenterOfMass = Vector2.zero;
            if (m_OffsetMode == RigidbodyDragOffsetMode2D.Touch)
            {
                offsetFromCenterOfMass = (Vector2)touchPosition - centerOfMass;
                foreach (IRigidbodyDragLimitOffsetFromCenterOfMass2D limit in GetComponents<IRigidbodyDragLimitOffsetFromCenterOfMass2D>())
                {
                    offsetFromCenterOfMass = limit.LimitOffsetFromCenterOfMass(this, offsetFromCenterOfMass);
                }
            }
            Vector2 grabPoint = centerOfMass + offsetFromCenterOfMass;
            return new Vector3(grabPoint.x, grabPoint.y, Transform.position.z);
        }

        /// <summary>
        /// Ends the drag. The observers still find the touch that held the body, to tell a tap from a drag.
        /// </summary>
        private void LetGo(bool cancelled)
        {
            IsDragging = false;
            foreach (IRigidbodyDragObserver2D observer in GetComponents<IRigidbodyDragObserver2D>())
            {
                if (cancelled)
                {
                    observer.OnDragCancelled2D(this);
                }
                else
                {
                    observer.OnDragEnded2D(this);
                }
            }
            Touch = null;
            Offset = Vector3.zero;
        }

        /// <summary>
        /// A screen point on the plane of the body.
        /// </summary>
        private Vector3 ScreenToWorld(Vector2 screenPoint)
        {
            float distance = Transform.position.z - Camera.transform.position.z;
            return Camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, distance));
        }
        #endregion
    }
}
