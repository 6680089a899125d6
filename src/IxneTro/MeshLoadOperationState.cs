/*
 * Mesh load operation states: Unknown by default, then Running, Cancelled or Done.
 */
namespace IxneTro
{
    public enum MeshLoadOperationState
    {
        Unknown,
        Running,
        Cancelled,
        Done
    }
}
