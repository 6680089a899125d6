using System;
using System.Collections.Generic;
using UnityEngine;


namespace PelneTra
{
    /// <summary>
    /// A place on the screen that takes touches for its GameObject: the box of its renderers, or the
    /// Bounds it is given, seen through its camera, or the whole screen with TouchAnywhere. While
    /// enabled it asks the TouchDispatcher for new touches at its priority; the touches it takes are
    /// told to every ITouchAreaObserver on its GameObject (down, enter, exit, up, cancelled), and no
    /// lower priority hears of them unless it passes touches through. With UseUnboundTouches it also
    /// takes a touch that began elsewhere, and that nothing holds, when it moves into the area.
    /// </summary>
    public class TouchArea : MonoBehaviour, ISingleTouchObserver
    {
        #region Properties
        public Camera Camera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public bool TouchAnywhere
        {
            get { return m_TouchAnywhere; }
            set { m_TouchAnywhere = value; }
        }

        public bool UseRendererBounds
        {
            get { return m_UseRendererBounds; }
            set { m_UseRendererBounds = value; }
        }

        public bool UseUnboundTouches
        {
            get { return m_UseUnboundTouches; }
            set
            {
                m_UseUnboundTouches = value;
                Reregister();
            }
        }

        public bool PassTouchesThrough
        {
            get { return m_PassTouchesThrough; }
            set
            {
                m_PassTouchesThrough = value;
                Reregister();
            }
        }

        public int Priority
        {
            get { return m_Priority; }
            set
            {
                m_Priority = value;
                Reregister();
            }
        }

        /// <summary>
        /// The area in world space: the box round the renderers when UseRendererBounds, else the one set.
        /// </summary>
        public Bounds Bounds
        {
            get { return m_UseRendererBounds ? RendererBounds : m_Bounds; }
            set { m_Bounds = value; }
        }

        private Bounds RendererBounds
        {
            get
            {
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                if (renderers.Length == 0)
                {
                    return m_Bounds;
                }
                Bounds bounds = renderers[0].bounds;
                for (int i = 1; i < renderers.Length; i++)
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }
                return bounds;
            }
        }
        #endregion

        #region Member Variables
        [SerializeField] private Camera m_Camera;
        [SerializeField] private bool m_TouchAnywhere;
        [SerializeField] private bool m_UseRendererBounds;
        [SerializeField] private bool m_UseUnboundTouches;
        [SerializeField] private bool m_PassTouchesThrough;
        [SerializeField] private int m_Priority;
        [SerializeField] private Bounds m_Bounds;

        /// <summary>
        /// The touches this area holds, each with whether it was inside the area when last seen.
        /// </summary>
        private readonly Dictionary<Touch, bool> m_Touches = new Dictionary<Touch, bool>();
        #endregion

        #region Class Methods
        public bool HitTest(Touch touch)
        {
            return HitTest(touch.Position);
        }

        /// <summary>
        /// Whether a point on the screen, in pixels, falls on the area at the area's depth.
        /// </summary>
        public bool HitTest(Vector2 screenPosition)
        {
            if (m_TouchAnywhere)
            {
                return true;
            }

            Camera camera = m_Camera ? m_Camera : Camera.main;
            if (!camera)
            {
                return false;
            }

            Bounds bounds = Bounds;
            float depth = bounds.center.z - camera.transform.position.z;
            Vector3 point = camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, depth));
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        private void Register()
        {
            TouchDispatcher.Instance.Add(this, m_Priority, !m_PassTouchesThrough, m_UseUnboundTouches);
        }

        private void Reregister()
        {
            if (isActiveAndEnabled)
            {
                Register();
            }
        }

        private void Notify(Action<ITouchAreaObserver> message)
        {
            foreach (ITouchAreaObserver observer in GetComponents<ITouchAreaObserver>())
            {
                message(observer);
            }
        }
        #endregion

        #region ISingleTouchObserver Methods
        bool ISingleTouchObserver.OnTouchBegan(Touch touch)
        {
            if (!HitTest(touch))
            {
                return false;
            }
            m_Touches[touch] = true;
            Notify(observer => observer.OnTouchDown(this, touch));
            return true;
        }

        void ISingleTouchObserver.OnTouchMoved(Touch touch)
        {
            bool inside = HitTest(touch);
            if (!m_Touches.TryGetValue(touch, out bool wasInside) || inside == wasInside)
            {
                return;
            }
            m_Touches[touch] = inside;
            if (inside)
            {
                Notify(observer => observer.OnTouchEnter(this, touch));
            }
            else
            {
                Notify(observer => observer.OnTouchExit(this, touch));
            }
        }

        void ISingleTouchObserver.OnTouchEnded(Touch touch)
        {
            if (m_Touches.Remove(touch))
            {
                Notify(observer => observer.OnTouchUp(this, touch));
            }
        }

        void ISingleTouchObserver.OnTouchCancelled(Touch touch)
        {
            if (m_Touches.Remove(touch))
            {
                Notify(observer => observer.OnTouchCancelled(this, touch));
            }
        }
        #endregion

        #region MonoBehaviour Methods
        private void OnEnable()
        {
            Register();
        }

        /// <summary>
        /// A disabled area takes nothing more, and the touches it held are cancelled.
        /// </summary>
        private void OnDisable()
        {
            TouchDispatcher.Instance.Remove(this);
            foreach (Touch touch in new List<Touch>(m_Touches.Keys))
            {
                m_Touches.Remove(touch);
                Notify(observer => observer.OnTouchCancelled(this, touch));
            }
        }
        #endregion
    }
}
