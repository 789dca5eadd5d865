using Core.Events;
using UnityEngine;

namespace Core.Utils
{
	public partial class PopupBase
	{
		/// <summary>
		/// Loads the popup's prefab, puts a copy on the screen canvas, counts it active, listens
		/// for the back key and plays its intro. Returns the popup, or null when the prefab is
		/// missing.
		/// </summary>
		public static T ShowPopup<T>(string prefabPath) where T : PopupBase
		{
			return ShowPopup<T>(prefabPath, null);
		}

		/// <summary>
		/// As ShowPopup, with the callback the popup calls with its result.
		/// </summary>
		public static T ShowPopup<T>(string prefabPath, System.Action<int> callback) where T : PopupBase
		{
			GameObject prefab = Resources.Load(prefabPath) as GameObject;
			if (prefab == null)
			{
				Debug.LogWarning("Popup prefab not found: " + prefabPath);
				return null;
			}

			GameObject go = Instantiate<GameObject>(prefab, MonoSingleton<UI.ScreenManager>.Instance.GetCanvas().transform, false);
			T popup = go.GetComponent<T>();

			popup.m_callback = callback;
			s_popupsActive++;
			s_popupPending = false;
			GeneralEvents.SystemBackPressed += popup.OnBackPressed;

			UI.UIAnimator uiAnimator = popup.GetComponent<UI.UIAnimator>();
			if (uiAnimator != null)
			{
				uiAnimator.PlayAnimation(ANIM_INTRO);
			}

			return popup;
		}
	}
}
