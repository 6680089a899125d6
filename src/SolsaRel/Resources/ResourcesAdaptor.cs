/*
 * Loads the asset synchronously through Resources.Load inside the constructor, so the adaptor is
 * finished as soon as it is built: isDone is always true and keepWaiting always false. A null
 * reference, a null or empty resource path, or a failed load leaves asset null and sets error.
 */
using UnityEngine;


namespace SolsaRel.Resources
{
    /// <summary>
    /// Loads a referenced asset from the Resources folders by its resource path.
    /// </summary>
    public class ResourcesAdaptor : IResourceReferenceAdaptor
    {
        private readonly Object m_Asset;
        private readonly string m_Error;

        public ResourcesAdaptor(IResourceReference reference, System.Type type)
        {
            string path = reference != null ? reference.ResourcePath : null;
            if (string.IsNullOrEmpty(path))
            {
                m_Error = "The resource reference has no resource path.";
                return;
            }
            m_Asset = UnityEngine.Resources.Load(path, type);
            // Resources.Load gives null when nothing of the requested type lies at that path.
            if (m_Asset == null)
            {
                m_Error = string.Format("Could not load the resource at '{0}' as {1}.", path, type.Name);
            }
        }

        public Object asset
        {
            get { return m_Asset; }
        }

        public string error
        {
            get { return m_Error; }
        }

        public bool isDone
        {
            get { return true; }
        }

        public bool keepWaiting
        {
            get { return !isDone; }
        }
    }
}
