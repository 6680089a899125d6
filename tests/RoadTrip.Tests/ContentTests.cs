/*
 * Checks that project content behaves as the shipped data says: layer names and masks, localized
 * title prefabs, content deactivation and asynchronous resource loading. Private fields are filled
 * with the Set helper by field name before the code under test reads them. Each test advances
 * EngineLoop by a frame where Start or a deferred destroy must run.
 */
using System.Collections;
using System.Globalization;
using CalterelLocalization;
using RoadTrip.Core;
using SolsaRel.Resources;
using UnityEngine;
using Xunit;
using static RoadTrip.Example.Art;

namespace RoadTrip.Tests
{
    public class ContentTests : EngineTest
    {
        private static ResourceReference Reference(string resourcePath)
        {
            var reference = new ResourceReference();
            // The reference has no public way to set its path, so the private m_ResourcePath is
            // written directly.
            Set(reference, "m_ResourcePath", resourcePath);
            return reference;
        }

        private class Preloader : MonoBehaviour
        {
            public ResourceReference Resource;
            public Object Loaded;

            /// <summary>
            /// Unity runs an IEnumerator Start as a coroutine, so Loaded is set only after the
            /// request it yields has finished.
            /// </summary>
            private IEnumerator Start()
            {
                ResourceReferenceLoaderRequest request = ResourceReferenceLoader.LoadAsync<Object>(Resource);
                yield return request;
                Loaded = request.asset;
            }
        }

        [Fact]
        public void NameToLayerGivesTheShippedLayerIndexAndGetMaskABitMask()
        {
            Assert.Equal(8, LayerMask.NameToLayer("Road"));
            // VehicleBody is layer 9, so its mask is 1 << 9 = 512.
            Assert.Equal(1 << 9, LayerMask.GetMask("VehicleBody"));
        }

        [Fact]
        public void UnknownAndEmptyLayerNamesAreNoLayerAndStayOutOfMasks()
        {
            Assert.Equal(-1, LayerMask.NameToLayer("Clouds"));
            Assert.Equal(-1, LayerMask.NameToLayer(""));
            // The unknown "Clouds" adds no bit. Road 1 << 8 = 256 plus VehicleWheel 1 << 10 = 1024
            // gives 1280.
            Assert.Equal(1 << 8 | 1 << 10, LayerMask.GetMask("Road", "Clouds", "VehicleWheel"));
        }

        [Fact]
        public void TitleArtLocalizerInstantiatesTheLocalizedTitlePrefabUnderItself()
        {
            var titles = new LocalizedPrefabReference();
            // Languages and prefabs pair by index. "xx" maps to OtherTitle, and the current UI
            // language maps to Title.
            Set(titles, "m_Languages", new[] { "xx", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName });
            Set(titles, "m_Prefabs", new[] { new GameObject("OtherTitle"), new GameObject("Title") });
            TitleArtLocalizer localizer = Make<TitleArtLocalizer>("Logo", l => Set(l, "m_LocalizedTitlePrefabs", titles));
            localizer.transform.position = new Vector3(5f, 2f, 0f);

            // One frame lets the localizer's start-up code instantiate the title.
            EngineLoop.Step();

            Transform title = localizer.transform.Find("Title(Clone)");
            Assert.NotNull(title);
            Assert.Equal(1, localizer.transform.childCount);
            // The localizer sits at (5, 2, 0), yet the title is placed at local zero under it.
            Assert.Equal(Vector3.zero, title.localPosition);
        }

        [Fact]
        public void DeactivatingTheContentDestroysTheStory()
        {
            // The story manager is used first, so there is an instance for deactivation to remove.
            StoryManager.Instance.Vehicle = VehicleType.Car;
            var info = (ContentInfo)Resources.Load("RoadTrip/ContentInfo", typeof(ContentInfo));

            info.OnProjectNavigatorDidDeactivateContent();
            // Unity destroys objects at the end of the frame, so a step is needed before the
            // lookup.
            EngineLoop.Step();

            Assert.Null(Object.FindObjectOfType<StoryManager>());
        }

        [Fact]
        public void AResourceReferenceLoadCompletesInACoroutine()
        {
            Preloader preloader = Make<Preloader>("Preloader", p => p.Resource = Reference("RoadTrip/ContentInfo"));

            EngineLoop.Step();

            // The load finishes within one frame.
            Assert.IsType<ContentInfo>(preloader.Loaded);
        }

        [Fact]
        public void AResourceReferenceThatCannotLoadIsDoneWithAnError()
        {
            ResourceReferenceLoaderRequest request = ResourceReferenceLoader.LoadAsync<Object>(Reference("RoadTrip/Missing"));

            // A path that cannot be loaded completes at once instead of waiting for a frame.
            Assert.True(request.isDone);
            Assert.Null(request.asset);
            Assert.NotNull(request.error);
        }
    }
}
