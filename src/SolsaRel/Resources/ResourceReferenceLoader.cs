namespace SolsaRel.Resources
{
    public static class ResourceReferenceLoader
    {
        /// <summary>
        /// Starts loading the referenced asset as a T; yield the request in a coroutine to wait for it.
        /// </summary>
        public static ResourceReferenceLoaderRequest LoadAsync<T>(ResourceReference reference) where T : UnityEngine.Object
        {
            return new ResourceReferenceLoaderRequest(new ResourcesAdaptor(reference, typeof(T)));
        }
    }
}
