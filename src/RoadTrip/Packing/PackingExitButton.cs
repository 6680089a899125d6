/*
 * Exit button for the packing scene. It follows one touch from press to release and, if the
 * release lands inside its touch area, plays feedback and asks the enclosing
 * PackingSceneController to navigate.
 */
namespace RoadTrip.Packing
{
	using UnityEngine;

	using PelneTra;
	using RoadTrip.Garage;

	public class PackingExitButton : ContinueButton
	{
		public bool Navigate()
		{
			PackingSceneController packingSceneController = GetComponentInParent<PackingSceneController>();
			// Fails when no controller is found or one is already navigating.
			if (packingSceneController && !packingSceneController.IsNavigating)
			{
				packingSceneController.Navigate();
				return true;
			}
			return false;
		}

		protected override void OnTouchDown(TouchArea touchArea, PelneTra.Touch touch)
		{
			// Any later touch is ignored while one is already being tracked.
			if (Touch == null)
			{
				Touch = touch;
			}
		}

		protected override void OnTouchUp(TouchArea touchArea, PelneTra.Touch touch)
		{
			if (touch == Touch)
			{
				if (TouchArea.HitTest(touch.Position))
				{
					AudioSet.Play("Tap");
					Bounce.Trigger();
					if (Navigate())
					{
						// Disabling the touch area after a successful request stops further
						// presses from navigating again.
						TouchArea.enabled = false;
					}
				}
				Touch = null;
			}
		}

		protected override void OnTouchCancelled(TouchArea touchArea, PelneTra.Touch touch)
		{
			if (touch == Touch)
			{
				Touch = null;
			}
		}
	}
}
