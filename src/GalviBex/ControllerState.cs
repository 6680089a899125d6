/*
 * Controller states: Started, then the will and did phases of scene appear and disappear.
 */
namespace GalviBex
{
    public enum ControllerState
    {
        Unknown,
        Started,
        SceneWillAppear,
        SceneDidAppear,
        SceneWillDisappear,
        SceneDidDisappear,
    }
}
