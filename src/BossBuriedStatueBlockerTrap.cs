/*
 * While the trap's AnimStateMachine is in its "Action" state, a temporary pathfinding obstacle
 * lies along a line from the trap in the direction it faces. Entering the state adds the obstacle
 * to the current room and leaving it removes it again.
 */
using UnityEngine;

public class BossBuriedStatueBlockerTrap : MonoBehaviour
{
    private PropTrap m_trap;
    private AnimStateMachine m_states;

    // Use this for initialization
    void Start()
    {
        m_trap = GetComponent<PropTrap>();
        m_states = GetComponent<AnimStateMachine>();

        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateOnExitState(OnExitState);
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnEnterState(int oldStateId, string oldStateName)
    {
        switch (m_states.GetStateName())
        {
            case "Action":
            {
                OnStartAttack();
                break;
            }
        }
    }

    /// <summary>
    /// Registered as the exit delegate in Start, so OnEndAttack is reached through it.
    /// </summary>
    private void OnExitState(int newStateId, string newStateName)
    {
        switch (m_states.GetStateName())
        {
            case "Action":
            {
                OnEndAttack();
                break;
            }
        }
    }

    private void OnStartAttack()
    {
        // The line runs 200 units along the trap's face rotation applied to the right vector; a
        // trap at (0, 0) with no rotation gives the end point (200, 0).
        Vector2[] points = new Vector2[] { transform.position, (Vector2)transform.position + (Vector2)((m_trap.GetFaceRotation(-1) * (Vector3.right * 200)))  };

        if (Debug.isDebugBuild)
        {
            // Shown only in debug builds, and only for the frame the attack starts.
            Debug.DrawLine(points[0], points[1], Color.blue);
        }

        SystemLevel.GetCurrentRoom().AddTemporaryPathfindingObstacle(points);
    }

    private void OnEndAttack()
    {
        // This takes no argument, so it removes the current room's temporary obstacle rather than
        // naming this trap's line.
        SystemLevel.GetCurrentRoom().RemoveTemporaryPathfindingObstacle();
    }
}
