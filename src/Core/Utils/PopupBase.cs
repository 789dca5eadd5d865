/*
 * Shared static counters track how many popups are open and whether one is pending.
 * IsTherePopupActive reports true for either case. Close lowers the count and plays a close sound.
 * It then plays an outro animation and destroys the object when that finishes, or destroys it at
 * once if there is no UIAnimator. OnBackPressed closes a popup only when it is the single active
 * one.
 */
using Core.Audio;
using Core.Utils;
using UnityEngine;
using Core.Events;

namespace Core.Utils
{
	public partial class PopupBase : RequestBaseBehaviour
	{    
		private const string ANIM_INTRO  = "Intro";
		private const string ANIM_OUTRO  = "Outro";
		private const string AUDIO_CLOSE = "BUTTON_BACK";


		//===========================================================
		// Public Functions
		//===========================================================

		protected System.Action<int> m_callback;
		
		public static void LogPendingPopup()
		{
			s_popupPending = true;
		}
		
		public static bool IsTherePopupActive()
		{
			return s_popupsActive > 0 || s_popupPending;
		}
		
		public static int NumPopupsActive()
		{
			return s_popupsActive;
		}		

		protected virtual void Close()
		{
			// The count drops as soon as Close starts, so it already excludes this popup while its
			// outro is still playing.
			s_popupsActive--;
			var uiAnimator = GetComponent<UI.UIAnimator>();
			
			MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_CLOSE, AudioManager.AudioCategory.SFX);
			
			if (uiAnimator != null)
			{
				uiAnimator.PlayAnimation(ANIM_OUTRO, () =>
				{
					Destroy(gameObject);
				});
			}
			else
			{
				Destroy(gameObject);
			}
			
			GeneralEvents.SystemBackPressed -= OnBackPressed;
		}
		
		protected virtual void OnBackPressed()
		{
			// Example: with two popups open, the count is 2 and this handler does nothing; once it
			// is 1, the back press closes this popup.
			if (NumPopupsActive() == 1)
			{
				Close();
			}
		}

		private static int s_popupsActive = 0;

		private static bool s_popupPending = false;
	}
}
