/*
 * Resolves layer names and numbers against the layer list stored in the RoadTrip/ContentInfo
 * resource. Each call is forwarded to TalsaVio.Content.LayerMask together with that list.
 */
using TalsaVio;
using TalsaVio.Content;
using System;
using UnityEngine;

namespace RoadTrip
{
    public static class LayerMask
    {
        #region Properties

        private static string[] Map
        {
            get
            {
                // The resource is loaded again on every access, so each public method performs one
                // load per call.
                var contentInfo = Resources.Load("RoadTrip/ContentInfo", typeof(ContentInfo)) as ContentInfo;
                return contentInfo.TagManager.Layers;
            }
        }

        #endregion

        #region Public Methods

        public static Int32 GetMask(params String[] names)
        {
            return TalsaVio.Content.LayerMask.GetMask(Map, names);
        }

        public static String LayerToName(Int32 layer)
        {
            return TalsaVio.Content.LayerMask.LayerToName(Map, layer);
        }

        public static Int32 NameToLayer(String name)
        {
            return TalsaVio.Content.LayerMask.NameToLayer(Map, name);
        }

        #endregion
    }
}
