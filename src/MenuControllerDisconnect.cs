/*
 * A modal popup for a user whose controller is disconnected. CreateInstance clones this object and
 * calls Initialise, which fills in the message, decides whether a cancel option exists and pauses
 * the game. Update waits out a short input block, then closes the popup either when the user no
 * longer exists or when Alt is pressed with cancel allowed. In the Alt case it drops the player
 * out and may remove the user. OnDestroy releases the pause unless shutdown is in progress.
 */
using UnityEngine;

public class MenuControllerDisconnect : MonoBehaviour
{
    [SerializeField]
    private TextMesh m_text;
    [SerializeField]
    private Transform m_dialogueBackground;
    [SerializeField]
    private GameObject m_continueButton;
    [SerializeField]
    private GameObject m_cancelButton;
    [SerializeField]
    private TextMesh m_cancelText;

    [SerializeField]
    private float m_blockInputDuration = 0.5f;

    private enum CancelBehaviour
    {
        None,
        RemoveUser,
        RemoveJustPlayer,
    }

    private string m_reassignUserId;
    /// <summary>
    /// Stays RemoveUser when Initialise finds no user for the id.
    /// </summary>
    private CancelBehaviour m_cancelBehaviour = CancelBehaviour.RemoveUser;

    public GameObject CreateInstance(string reassignUserId)
    {
        GameObject newGo = (GameObject)GameObject.Instantiate(gameObject);
        newGo.GetComponent<MenuControllerDisconnect>().Initialise(reassignUserId);
        return newGo;
    }

    void Initialise(string reassignUserId)
    {
        m_reassignUserId = reassignUserId;

        int numHumanPlayers = SystemPlayers.GetNumHumanPlayers();

        UserData userData = SystemUsers.Get.GetUserByUid(m_reassignUserId);
        if (userData)
        {
            m_text.text = userData.GetPlatformDisplayName() + "'s wireless controller is not connected.\n\n";
            // Cancel is hidden for single-player, tutorial and challenge matches. Otherwise it
            // drops out just the player during a game, and removes the whole user outside one.
            if (numHumanPlayers <= 1 || SystemGame.GetIsTutorialMatch() || SystemMenu.GetChallengeMode())
            {
                m_cancelBehaviour = CancelBehaviour.None;
            }
            else if (numHumanPlayers > 1)
            {
                m_cancelText.text = @"Drop Out";
                if (SystemGame.GetGameInProgress())
                {
                    m_cancelBehaviour = CancelBehaviour.RemoveJustPlayer;
                }
                else
                {
                    m_cancelBehaviour = CancelBehaviour.RemoveUser;
                }
            }
        }

        if (m_cancelBehaviour == CancelBehaviour.None)
        {
            m_cancelButton.gameObject.SetActive(false);
            // With no cancel button, the continue button is moved along x to take its place.
            m_continueButton.transform.localPosition = m_continueButton.transform.localPosition.WithX(37.5f);
        }

        // Places the popup 10 units beyond the menu camera's near clip plane along z.
        transform.position = transform.position.WithZ(SystemMenu.GetCamera().transform.position.z + SystemMenu.GetCamera().nearClipPlane + 10.0f);

        SystemTime.PauseGame();
    }

    void Update()
    {
        if (m_blockInputDuration > 0.0f)
        {
            // The serialized delay counts down per frame: 0.5 s at 60 fps ignores input for about
            // 30 frames.
            m_blockInputDuration -= Time.deltaTime;
            return;
        }

        bool done = false;

        UserData userData = SystemUsers.Get.GetUserByUid(m_reassignUserId);
        if (userData)
        {
            if (!done && m_cancelBehaviour != CancelBehaviour.None && SystemInput.InputDown(eInput.Alt))
            {
                done = true;

                // An assigned player id of -1 means the user holds no player slot, so there is
                // nothing to drop out.
                if (userData.GetAssignedPlayerId() != -1)
                {
                    SystemPlayers.Get.DropOut(userData.GetAssignedPlayerId());
                }

                if (m_cancelBehaviour == CancelBehaviour.RemoveUser)
                {
                    SystemUsers.Get.RemoveUser(userData.GetUid());
                }
            }
        }
        else
        {
            // A user that has gone away closes the popup without further input.
            done = true;
        }

        if (done)
        {
            SystemMenu.Get.HideModalPopup(gameObject);
        }
    }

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
