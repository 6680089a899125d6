/*
 * Navigator states that pair each NavigateTo state with the state it settles into.
 */
namespace TalsaVio.Project
{
    public enum ProjectNavigatorState
    {
        Unknown,
        Project,
        NavigateToContent,
        Content,
        NavigateToProject,
        NavigateToError,
        Error
    }
}
