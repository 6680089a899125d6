/*
 * Load result: the asset, any error text, and the done and keep-waiting flags.
 */
using UnityEngine;


namespace SolsaRel.Resources
{
    public interface IResourceReferenceAdaptor
    {
        /// <summary>
        /// Object here is UnityEngine.Object, taken from the using directive.
        /// </summary>
        Object  asset { get; }
        string  error { get; }
        bool    isDone { get; }
        bool    keepWaiting { get; }
    }
}
