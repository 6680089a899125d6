/*
 * Exposes a fixed high anti-alias level and a slow-device check, and runs the anti-aliasing step
 * on Awake.
 */
using UnityEngine;
using GalviBex;

namespace RoadTrip
{
	public class DeviceUtil : MonoBehaviour
	{
		public static DeviceUtilAntiAliasLevel AntiAliasLevel { get { return DeviceUtilAntiAliasLevel.High; } }

		public static bool IsSlowDevice
		{
			get
			{
				// An OS version of 15 or below counts as slow.
				if(Controller.Instance 
				   && System.Convert.ToInt32(Controller.Instance.Native.OperatingSystemVersion) <= 15)
				{
					return true;
				}

				return false;
			}
		}

		public void Awake()
		{
			ApplyAntiAliasingLevel();
		}

		public void ApplyAntiAliasingLevel()
		{
		}
	}
}
