/*
 * Fills a popup's title and body text from two strings passed to Init; closing comes from
 * PopupBase.
 */
using UnityEngine;
using Core.Utils;
using UnityEngine.UI;

//===========================================================
// Common Pop-up for showing server stuff
//===========================================================

namespace UI.Popups
{
	public class GodMessagePopup : PopupBase
	{

		public const string PREFAB_NAME = "Prefabs/Popups/GodMessagePopup";

		[SerializeField] Text m_title;
		[SerializeField] Text m_body;

		/// <summary>
		/// Call after instantiating the prefab; both Text fields must be assigned in the prefab.
		/// </summary>
		public void Init(string title, string body)
		{
			m_title.text = title;
			m_body.text = body;
		}
	} // class GodMessagePopup

} // namespace UI.Popups
