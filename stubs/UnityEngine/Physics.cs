// Stand-in for the Unity engine: the 3D colliders that primitives come with; the 2D game only switches them off.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MeshCollider : Collider { }
}
