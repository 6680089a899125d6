using UnityEngine;
using MelvoRo;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Scales the airbag to match the collider.
    /// </summary>
    public class StuntRampAirbag : MonoBehaviour
    {
        private BoxCollider2D BoxCollider;
        private Transform BoxTransform;
        private Vector2 InitialBoxTop;
        private Vector2 InitialBoxBottom;
        
        private void Start()
        {
            this.BoxTransform = this.transform.Find("Box");
            this.BoxCollider = this.BoxTransform.GetComponent<BoxCollider2D>();
            
            this.InitialBoxTop = this.BoxTop;
            this.InitialBoxBottom = this.BoxBottom;
        }
        
        private void Update()
        {
            // Get the initial and current values to create a relative scale factor
            Vector2 initial = this.InitialBoxTop - this.InitialBoxBottom;
            Vector2 current = this.BoxTop - this.InitialBoxBottom;
            
            // Ratio of changes in y-size
            float ratio = (current.y / initial.y);
            
            // Multiple all sub-children's mesh animators and scale them based on the new relative scale
            var children = this.GetComponentsInChildren<MeshAnimator>();
            
            foreach (var child in children)
            {
                child.transform.localScale = new Vector3((1f + 1f / ratio) * 0.5f, ratio, 1);
            }
        }
        
        /// <summary>
        /// Top of the box collider in world space.
        /// </summary>
        private Vector2 BoxTop
        {
            get
            {
                var bounds = this.BoxCollider.bounds;
                return new Vector2(bounds.center.x, bounds.max.y);
            }
        }
        
        /// <summary>
        /// Bottom of the box collider in world space.
        /// </summary>
        private Vector2 BoxBottom
        {
            get
            {
                var bounds = this.BoxCollider.bounds;
                return new Vector2(bounds.center.x, bounds.min.y);
            }
        }
    }
}
