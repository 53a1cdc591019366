using UnityEngine;

public class MenuPlayerMenu : MonoBehaviour
{
    // assign prefabs for each player in the inspector
    [SerializeField]  private MenuTextMenuItem[] m_playerMenuItemPrefabs = new MenuTextMenuItem[4];

    // Use this for initialization
    void Awake()
    {
        MenuTextMenu menu = GetComponent<MenuTextMenu>();
        int pid = MenuPlayerNumber.GetPlayerNumber(gameObject);
        
        if( menu != null && ExtentionMethods.IsIndexValid(m_playerMenuItemPrefabs, pid) )
        {
            menu.SetDefaultMenuItemPrefab(m_playerMenuItemPrefabs[pid]);
            menu.SetPlayerId(pid);
        }
    }
}
