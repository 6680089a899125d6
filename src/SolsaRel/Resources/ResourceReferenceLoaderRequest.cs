using UnityEngine;


namespace SolsaRel.Resources
{
    /// <summary>
    /// A load of a referenced asset: a coroutine that yields it waits until the adaptor is done.
    /// </summary>
    public class ResourceReferenceLoaderRequest : CustomYieldInstruction
    {
        private readonly IResourceReferenceAdaptor m_Adaptor;

        public ResourceReferenceLoaderRequest(IResourceReferenceAdaptor adaptor)
        {
            m_Adaptor = adaptor;
        }

        public Object asset
        {
            get { return m_Adaptor.asset; }
        }

        public string error
        {
            get { return m_Adaptor.error; }
        }

        public bool isDone
        {
            get { return m_Adaptor.isDone; }
        }

        public override bool keepWaiting
        {
            get { return m_Adaptor.keepWaiting; }
        }
    }
}
