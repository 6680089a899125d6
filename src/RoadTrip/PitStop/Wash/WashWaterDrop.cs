using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.PitStop.Wash
{
    /// <summary>
    /// A drop of water sprayed by the <see cref="WashNozzle"/>.  Each physics step it looks at what it
    /// has reached: every soap bubble it runs into is rinsed down the car and soaps the drop, every dirt
    /// splat it runs over is cleaned (the more for the soap it carries), and on the floor it splashes
    /// and goes back to the nozzle's pool.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class WashWaterDrop : MonoBehaviour
    {
        #region Inspector Members

        [Tooltip("The amount of dirt a drop cleans, scaled by the soap bubbles it hits")]
        [SerializeField]
        protected float m_cleanValue;

        #endregion

        #region Non-Inspector Members

        private Transform m_transform;

        private readonly HashSet<Component> m_reached = new HashSet<Component>();

        #endregion

        #region Properties

        protected float CleanValue { get { return m_cleanValue; } }

        /// <summary>
        /// How much more dirt the drop cleans for the soap it has picked up: the largest
        /// <see cref="WashSoapBubble.CleaningScale"/> among the bubbles it hit, 1 without soap.
        /// </summary>
        public float CleaningScale { get; private set; }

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

        #endregion

        #region from Unity Developers

        private void Reset()
        {
            m_cleanValue = 0.01f;
        }

        private void OnEnable()
        {
            CleaningScale = 1f;
            m_reached.Clear();
        }

        private void FixedUpdate()
        {
            WashSceneController scene = WashSceneController.Current;
            if ( !scene )
            {
                return;
            }

            Vector2 position = Transform.position;
            RinseSoapBubbles( scene.Sponge, position );
            Clean( scene, position );

            if ( position.y <= scene.FloorY )
            {
                scene.Nozzle.Splash( Transform.position );
                scene.Nozzle.DestroyWaterDrop( this );
            }
        }

        #endregion

        /// <summary>
        /// Pushes down each soap bubble the drop comes into, picking up its soap.
        /// </summary>
        private void RinseSoapBubbles( WashSponge sponge, Vector2 position )
        {
            if ( !sponge.HasActiveBubbles )
            {
                return;
            }

            foreach ( WashSoapBubble bubble in sponge.ActiveBubbles )
            {
                if ( ( position - (Vector2)bubble.Transform.position ).sqrMagnitude <= bubble.RadiusSquared &&
                    m_reached.Add( bubble ) )
                {
                    CleaningScale = Mathf.Max( CleaningScale, bubble.CleaningScale );
                    bubble.OnWaterDropHit();
                }
            }
        }

        /// <summary>
        /// Cleans each dirt splat the drop comes onto
        /// </summary>
        private void Clean( WashSceneController scene, Vector2 position )
        {
            if ( scene.SpawnedDirtSplats == null )
            {
                return;
            }

            List<WashDirtSplat> reachedDirts = scene.SpawnedDirtSplats.FindAll( dirt =>
                ( position - (Vector2)dirt.Transform.position ).sqrMagnitude <= dirt.Radius * dirt.Radius &&
                m_reached.Add( dirt ) );

            foreach ( WashDirtSplat dirt in reachedDirts )
            {
                dirt.Clean( CleanValue * CleaningScale );
            }
        }
    }
}
