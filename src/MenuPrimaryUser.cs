/*
 * Shows the primary user's platform display name when a platform uid is set and otherwise hides
 * the panel; this check runs only once, in Awake. On PS4 the change-profile object is hidden and
 * the backdrop is moved to local y 2.4.
 */
using UnityEngine;

public class MenuPrimaryUser : MonoBehaviour
{
    [SerializeField]  private GameObject m_panel;
    [SerializeField]  private TextMesh m_userNameText;
    [SerializeField]  private GameObject m_changeProfile;
    [SerializeField]  private Transform m_backDrop;


    void Awake()
    {
        UpdateDisplay();

        if( m_changeProfile && Constants.Platform == ePlatform.PS4)
        {
            m_changeProfile.SetActive(false);

            if( m_backDrop )
            {
                m_backDrop.transform.localPosition = m_backDrop.transform.localPosition.WithY(2.4f);
            }
        }

    }
    

    private void UpdateDisplay()
    {
        UserData primary_user = Singleton<SystemUsers>.Get.GetPrimaryUser();
        if (primary_user == null)
        {
            // With no primary user, the panel keeps whatever active state it already had.
            return; //i've seen this happen, not sure why.
        }

        if (primary_user.GetPlatformUid() != string.Empty)
        {
            m_panel.SetActive(true);
            m_userNameText.text = primary_user.GetPlatformDisplayName();
        }
        else
        {
            m_panel.SetActive(false);
        }
    }
}
