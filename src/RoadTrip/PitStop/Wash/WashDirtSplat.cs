using UnityEngine;

namespace RoadTrip.PitStop.Wash
{
    /// <summary>
    /// A patch of dirt on the vehicle.  Scrubbing and rinsing wear it down, fading it as they go,
    /// and once it is clean it is taken off the vehicle by the <see cref="WashSceneController"/>.
    /// </summary>
    public class WashDirtSplat : MonoBehaviour
    {
        #region Inspector Members

        [Tooltip("How much cleaning takes this splat off the car")]
        [SerializeField]
        protected float m_dirt = 1f;

        #endregion

        #region Non-Inspector Members

        private Transform m_transform;
        private Renderer m_renderer;
        private MeshFilter m_meshFilter;

        private WashSceneController m_washSceneController;

        #endregion

        #region Properties

        public Transform Transform
        {
            get
            {
                if ( !m_transform )
                {
                    m_transform = GetComponent<Transform>();
                }

                return m_transform;
            }
        }

        /// <summary>
        /// Half the width of the splat in the world, whichever way it is turned.
        /// </summary>
        public float Radius
        {
            get
            {
                if ( !MeshFilter || !MeshFilter.sharedMesh )
                {
                    return 0f;
                }

                return MeshFilter.sharedMesh.bounds.extents.x * Transform.lossyScale.x;
            }
        }

        /// <summary>
        /// The share of the dirt still on the car, from 1 down to 0.
        /// </summary>
        public float Dirtiness
        {
            get { return Mathf.Clamp01( CleaningLeft / m_dirt ); }
        }

        private float CleaningLeft { get; set; }

        private WashSceneController WashSceneController
        {
            get
            {
                if ( !m_washSceneController )
                {
                    m_washSceneController = GetComponentInParent<WashSceneController>();
                }

                return m_washSceneController;
            }
        }

        private Renderer Renderer
        {
            get
            {
                if ( !m_renderer )
                {
                    m_renderer = GetComponentInChildren<Renderer>();
                }

                return m_renderer;
            }
        }

        private MeshFilter MeshFilter
        {
            get
            {
                if ( !m_meshFilter )
                {
                    m_meshFilter = GetComponentInChildren<MeshFilter>();
                }

                return m_meshFilter;
            }
        }

        #endregion

        #region from Unity Developers

        private void Awake()
        {
            CleaningLeft = m_dirt;
        }

        #endregion

        /// <summary>
        /// Wears the splat down by the given amount of cleaning; the last of it tells the scene the splat is clean.
        /// </summary>
        public void Clean( float amount )
        {
            if ( CleaningLeft <= 0f )
            {
                return;
            }

            CleaningLeft -= amount;

            if ( Renderer && Renderer.sharedMaterial )
            {
                Color color = Renderer.material.color;
                color.a = Dirtiness;
                Renderer.material.color = color;
            }

            if ( CleaningLeft <= 0f && WashSceneController )
            {
                WashSceneController.OnDirtSplatCleaned( this );
            }
        }
    }
}
