/*
 * Serializable pair of an event name and its event token, editable in the inspector.
 */
using System;
using UnityEngine;


namespace GalviBex
{
    [Serializable]
    public struct AdjustEventDescription
    {
        public string eventName;
        public string eventToken;
    }
}
