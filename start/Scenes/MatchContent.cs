using UnityEngine;

// What a match needs: the content of Constants for play, and SystemLevel's prefab (SystemMain.m_systemGame).
public static class MatchContent
{
    // Called by the first scene's Constants builder, after the front end's own fields are set.
    public static void FillConstants(Constants constants)
    {
    }

    public static SystemLevel SystemLevelPrefab()
    {
        return Build.Add<SystemLevel>(Build.Prefab("SystemLevel"));
    }
}
