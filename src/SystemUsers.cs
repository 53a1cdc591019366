/*
 * Keeps the list of local users, each bound to a controller and given a uid such as User0 or User1
 * from a counter that only Reset rewinds. Adding and removing users notifies the registered
 * callbacks with the uid. Removal first marks the user Cleanup, so repeat calls are ignored, and
 * losing the primary user shows a prompt that loads the main menu scene. Lookups use List.Find and
 * return the first match or null. Platform sign-in here only records a single pending request,
 * guarded by a non-empty uid.
 */
using System.Collections.Generic;
using UnityEngine;

public class SystemUsers : Singleton<SystemUsers>
{
	public enum PlatformSignInResult
	{
		SuccessChanged = 0,
		SuccessUnchanged,
		FailedDuplicate,
		Cancelled,
		SignOut
	}

	public delegate void OnPlatformSignInComplete(PlatformSignInResult result, string userUid);

	private System.Action<string> m_onUserAddedCallback								= null;
	private System.Action<string> m_onUserRemovedCallback							= null;
	private OnPlatformSignInComplete m_onPlatformSignInCompleteCallback				= null;

	private List<UserData> m_users 													= new List<UserData>();
	/// <summary>
	/// Starts at -1 so the first GetNextUserId returns User0.
	/// </summary>
	private int m_userId															= -1;
	/// <summary>
	/// An empty string means no sign-in is pending.
	/// </summary>
	private string m_platformSignInUserUid											="";
	private eController m_platformSignInControllerId         						= eController.None;
	
	public SystemUsers()
    {
        
    }
	
	public void Reset()
	{
        Debug.Log("Reset users...");
		// Removal callbacks fire for every user before the list is cleared, and the id counter
		// restarts so the next user is User0 again.
		if (m_onUserRemovedCallback != null)
		{
			foreach(UserData user in m_users)
			{	
				m_onUserRemovedCallback(user.GetUid());
			}
		}

		m_users.Clear();
		m_userId = -1;
	}

	public UserData AddUser(eController controllerId)
	{
		UserData user = new UserData();
		user.SetUid(GetNextUserId());
		user.SetAssignedControllerId(controllerId);
		m_users.Add(user);

		if (m_onUserAddedCallback != null)
		{
			m_onUserAddedCallback(user.GetUid());
		}

		return user;
	}

	public void RemoveUser(string uid)
	{
		UserData user = GetUserByUid(uid);
		// Users already in Cleanup are skipped, so the removal callback runs once per user.
		if (user && user.GetState() != UserData.State.Cleanup)
		{
			user.SetState(UserData.State.Cleanup);

			if (m_onUserRemovedCallback != null)
			{
				// Fires before the user leaves m_users, so listeners can still find it by uid.
				m_onUserRemovedCallback(uid);
			}

			// clear up cached user
			m_users.RemoveAll(x => x.GetUid() == uid);

			if (user.IsPrimaryUser())
			{
				// back to the main menu...
				Singleton<SystemMenu>.Get.ShowPrompt("Sign Out", "There was a change in the primary user and you will now be returned to the title screen.", "Ok", () =>
				{
					UnityEngine.SceneManagement.SceneManager.LoadScene("SceneMenuMain");
				});
			}
		}
	}

	public UserData GetUserByUid(string uid)
	{
		return m_users.Find(x => x.GetUid() == uid);
	}

	// find user by controller id
	public UserData GetUserByControllerId(eController controllerId)
	{
		return m_users.Find(x=> x.GetAssignedControllerId() == controllerId);
	}


	public UserData GetUserByXboxControllerId(ulong xboxControllerId)
	{
		return m_users.Find(x => x.GetAssignedXboxControllerId() == xboxControllerId);
	}

	public UserData GetUserByPlatformUid(string uid)
	{
		return m_users.Find(x => x.GetPlatformUid() == uid);
	}
	
	public UserData GetUserByPlayerId(int id)
	{
		return m_users.Find(x => x.GetAssignedPlayerId() == id);
	}

	public UserData GetPrimaryUser()
	{
		return m_users.Find(x => x.IsPrimaryUser());
	}

	/// <summary>
	/// Returns the live list, so changes made by callers affect this system.
	/// </summary>
	public List<UserData> GetUsers()
	{
		return m_users;
	}

	public bool IsPlatformSigningIn()
	{
		return m_platformSignInUserUid != "";
	}

	public bool RequestPlatformSignInByUid(string uid, OnPlatformSignInComplete callback)
	{
		UserData user = Singleton<SystemUsers>.Get.GetUserByUid(uid);
		if (user == null)
		{
			Debug.LogError("SystemUsers::RequestPlatformSignInByUid - No user with uid: " + uid);
			return false;
		}

		// Only one request is allowed at a time, and the uid, the user's controller at request
		// time and the callback are stored together.
		if (m_platformSignInUserUid != "")
		{
			Debug.LogError("SystemUsers::RequestPlatformSignInByUid - Only one sign in allowed at a time.");
			return false;
		}

		m_platformSignInUserUid = uid;
		m_platformSignInControllerId = user.GetAssignedControllerId();
		m_onPlatformSignInCompleteCallback = callback;

		return true;
	}

	public void RegisterUserAddedCallback(System.Action<string> callback)
	{
        // This is a multicast delegate, so registering the same method twice makes it fire twice.
        m_onUserAddedCallback += callback;
    }

	public void UnregisterUserAddedCallback(System.Action<string> callback)
	{
		m_onUserAddedCallback -= callback;
	}

	public void RegisterUserRemovedCallback(System.Action<string> callback)
	{
        m_onUserRemovedCallback += callback;
    }

	public void UnregisterUserRemovedCallback(System.Action<string> callback)
	{
		m_onUserRemovedCallback -= callback;
	}

	public void SetPresence(string userUid, string presenceId)
	{
		Debug.Log("Setting user [" + userUid + "] to presenceId [" + presenceId + "]");
        UserData user = GetUserByUid(userUid);
		if (user)
		{
			user.SetPresence(presenceId);
		}
	}

	public bool GetControllerAssigned(eController controllerType)
	{
		return m_users.Exists(x => x.GetAssignedControllerId() == controllerType);
	}
	
	private string GetNextUserId()
	{
		// Increments and then formats, so after Reset the ids run User0, User1 and so on.
		m_userId++;
		return "User" + m_userId;
	}

	private void Awake()
    {
		SetSingleton();
	}

	private void Update()
    {
    }

	private void OnDestroy()
    {
	}
}
