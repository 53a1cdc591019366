using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sort by distance to a position
/// </summary>
public class PropComparer : IComparer<Prop>
{
    Vector2     m_playerPos;

    public PropComparer(Vector2 playerPos)
    {
        m_playerPos         = playerPos;
    }

    /// <summary>
    /// Null props sort last.
    /// </summary>
    public int Compare(Prop a, Prop b)
    {
        if (a == null)
        {
            return 1;
        }
        else if (b == null)
        {
            return -1;
        }

        // Truncating to int makes squared-distance gaps under 1 compare as equal.
        return (int)((a.GetActionCenterPoint() - m_playerPos).sqrMagnitude - (b.GetActionCenterPoint() - m_playerPos).sqrMagnitude);
    }
}

public class Prop : MonoBehaviour 
{
    [SerializeField]
    bool                    m_parentToRoomOnSpawn = false;

    Room                    m_room = null;

    /// <summary>
    /// Cached on first call. While no parent room exists it searches again each call.
    /// </summary>
    protected              Room                GetRoom()                       
                                               {   if (m_room == null)
                                                    {
                                                        m_room = gameObject.GetComponentInParents<Room>();
                                                    }

                                                    return m_room;
                                                }



    protected bool                  IsCurrentRoom()                 { return SystemLevel.IsCurrentRoom(GetRoom()); }

    void Start()
    {
        // parent to the room if it's null, and there is a current room
        if (m_parentToRoomOnSpawn && GetRoom() == null && Singleton<SystemLevel>.HasInstance() && SystemLevel.GetCurrentRoom() != null)
        {
            transform.parent      = SystemLevel.GetCurrentRoom().transform;
        }
    }

    // gets the mid point used to sort the closet person to this object
    // Open doors can return the centre of two exits for one player to blocking the "closest" test of a second player
    public virtual Vector2          GetActionCenterPoint()          { return transform.position; }
    public virtual bool             GetCanAction(PlayerData actioner, bool altButton = false)               { return true; }
    public virtual bool             OnPlayerCanAction(PlayerData actioner, bool altButton = false)          { return true; }
    /// <summary>
    /// Called when a player uses the prop. Subclasses override it.
    /// </summary>
    public virtual bool		        OnAction(Player actioner, bool altButton = false)       { return true; }
    public virtual string           GetActionText()                               { return string.Empty; }

	public virtual bool				GetPlayScaleBounceOnAction() 
	{ return true; }
};
