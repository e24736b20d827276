using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Nordarex
{
	// Attach this to buttons to make them play a sound when pressed.
	[RequireComponent(typeof(Button))]
	public class ButtonSoundPlayer : MonoBehaviour, IPointerDownHandler
	{
		/// <summary>
		/// This fires on press, not on click, so the sound plays even if the pointer is released
		/// off the button.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			// Disabled buttons stay silent. The sound manager must exist and be initialized first.
			if (GetComponent<Button>().interactable &&
				Locator.GetSoundManager() != null &&
				Locator.GetSoundManager().IsInitialized)
			{
				Locator.GetSoundManager().PlayOneShot(CommonSounds.SFXID.UIButtonPress);
			}
		}
	}
}
