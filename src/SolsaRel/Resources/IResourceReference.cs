/*
 * Identifies a resource by its GUID, asset bundle name, asset path and resource path.
 */
namespace SolsaRel.Resources
{
    public interface IResourceReference
    {
        string Guid { get; }
        string AssetBundleName { get; }
        string AssetPath { get; }
        string ResourcePath { get; }
    }
}
