/*
 * Sort order for mesh load operations; Descending is the zero value and the default.
 */
namespace IxneTro
{
    public enum MeshLoadOperationSortOrder
    {
        Descending,
        Ascending
    }
}
