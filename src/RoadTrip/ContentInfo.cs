/*
 * Content info that, after the base deactivation handling, destroys the StoryManager singleton so
 * story state does not outlive the content.
 */
using RoadTrip.Core;

namespace RoadTrip
{
    public class ContentInfo : TalsaVio.Content.ContentInfo
    {
        #region Class Methods
        public ContentInfo()
            : base()
        { }
        #endregion

        #region ProjectNavigatorEventListener Methods
        public override void OnProjectNavigatorDidDeactivateContent()
        {
            base.OnProjectNavigatorDidDeactivateContent();
            StoryManager.Destroy();
        }
        #endregion
    }
}
