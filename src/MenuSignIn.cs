/*
 * Opens a popup while SystemUsers runs a platform sign-in for a user uid. If the request returns
 * false, the popup hides itself at once. Otherwise it waits for OnSignInComplete.
 */
using UnityEngine;

public class MenuSignIn : MonoBehaviour
{
	public delegate void OnComplete(SystemUsers.PlatformSignInResult result, string userId);

	OnComplete m_onCompleteCallback;

	public GameObject CreateInstance(string userUid, OnComplete onCompleteCallback = null)
	{
		GameObject obj = Instantiate(gameObject) as GameObject;
		obj.GetComponent<MenuSignIn>().Initialise(userUid, onCompleteCallback);
		return obj;
	}

	void Initialise(string userUid, OnComplete onCompleteCallback = null)
	{
		m_onCompleteCallback = onCompleteCallback;

		if (SystemUsers.Get.RequestPlatformSignInByUid(userUid, OnSignInComplete) == false)
		{
			//	If no sign in prompt is shown then close this popup
			SystemMenu.Get.HideModalPopup(gameObject);
		}
	}

	void OnSignInComplete(SystemUsers.PlatformSignInResult result, string uid)
	{
		// The popup is hidden before the optional callback gets the result and uid.
		SystemMenu.Get.HideModalPopup(gameObject);
		if (m_onCompleteCallback != null)
		{
			m_onCompleteCallback(result, uid);
		}
	}
}
