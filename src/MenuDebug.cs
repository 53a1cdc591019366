/*
 * A debug popup that pauses the game when created through CreateInstance and hides the level GUI's
 * Debug element while open. Escape or a MsgResume message dismisses it, which hides the modal and
 * shows that element again; OnDestroy releases the pause unless shutdown is in progress.
 */
using UnityEngine;

public class MenuDebug : MonoBehaviour 
{
	public GameObject CreateInstance(int playerId = -1)
	{
		GameObject newGo = (GameObject)GameObject.Instantiate(gameObject);
		newGo.GetComponent<MenuDebug>().Initialise(playerId);
		return newGo;
	}

	void Initialise(int playerId)
	{
		SystemTime.PauseGame();
	}

    private void Start()
    {
        if (SystemLevel.HasInstance())
        {
            SystemLevel.GetGUI().Hide("Debug", false);
        }
    }

    void Update()
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            Dismiss();
        }
    }

    void MsgResume()
    {
        Dismiss();
    }

    /* Private Methods */
    void Dismiss()
    {
        SystemMenu.Get.HideModalPopup(gameObject);

        if (SystemLevel.HasInstance())
        {
            SystemLevel.GetGUI().Show("Debug");
        }
    }

    /* Mono Behaviour */
    void OnDestroy()
    {
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }
        
        if (SystemTime.HasInstance())
        {
            SystemTime.UnPauseGame();
        }
    }
}
