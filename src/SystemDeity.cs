/*
 * Persistent singleton that owns the configured deity list and the default deity. It answers
 * lookups by index, by name and by position among trial deities, and picks random unlocked
 * deities. Lock state is read from SystemUnlocks using m_prefab together with each deity's unlock
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SystemDeity : Singleton<SystemDeity>
{
    [SerializeField] private GameObject m_prefab;
    [SerializeField] private Deity m_defaultDeity;
    [SerializeField] private List<Deity> m_deities;

    private void Awake()
    {
        SetSingleton();

        DontDestroyOnLoad(this);
    }

    public List<Deity> EditorGetDeities()
    {
        return m_deities;
    }

    public static bool GetLocked( Deity deity )
    {
        // Uses the unlock name, so the lock state of a trial deity is separate from that of a
        // same-named normal deity.
        return SystemUnlocks.GetLocked( Instance.m_prefab, deity.GetUnlockName() );
    }

    public static bool GetUnlocked( Deity deity )
    {
        return SystemUnlocks.GetUnlocked( Instance.m_prefab, deity.GetUnlockName() );
    }

    public static List<Deity> GetDeities()
    { 
        return Get.m_deities;
    }

    public static Deity GetDeity( int index )
    {
        if( Get.m_deities.IsIndexValid( index ) )
        {
            return Get.m_deities[ index ];
        }

        return null;
    }

    public static Deity GetDeity( string name )
    {
        // Returns the first deity whose name matches, or null. Trial and normal deities with the
        // same name resolve to whichever comes first in the list.
        return Get.m_deities.Find( (Deity item) => item.GetName() == name );
    }

    public static Deity GetTrialDeity( int index )
    {
        // The index counts only trial deities. For the list [A, T1, B, T2], index 1 gives T2 and
        // index 2 gives null.
        List<Deity> trialDeities = Get.m_deities.FindAll( (Deity deity)=>deity.GetIsTrial() );
        if( trialDeities.IsIndexValid( index ) )
        {
            return trialDeities[ index ];
        }

        return null;             
    }

    public static Deity GetDefaultDeity()
    {
        return Get.m_defaultDeity;
    }

    public static Deity GetRandomUnlockedDeity()
    {
        SystemDeity instance = Instance;
        
        // Shuffles a copy so the configured order is kept, then returns the first eligible
        // unlocked deity, or null when none qualifies.
        List<Deity> deities = instance.m_deities.ShuffleListCopy();
        for( int i = 0; i < deities.Count; ++i )
        {
            if( !deities[ i ].GetNeverChooseRandomly() && SystemUnlocks.GetUnlocked( instance.m_prefab, deities[ i ].GetUnlockName() ) )
            {
                return deities[ i ];
            }
        }

        return null;
    }

    public static int GetRandomUnlockedDeityId()
    {
        SystemDeity instance = Instance;

        int[] candidateIds = new int[ instance.m_deities.Count ];
        for( int i = 0; i < candidateIds.Length; ++i )
        {
            candidateIds[ i ] = i;
        }

        candidateIds.Shuffle();

        for (int i = 0; i < candidateIds.Length; ++i) {
            // During a soak test, deities marked never-random can still be picked. The result is
            // an index into m_deities, or -1 when no deity is unlocked.
            if ((!instance.m_deities[ candidateIds[ i ] ].GetNeverChooseRandomly()) || SystemDebug.GetSoakTest()) {
                if (SystemUnlocks.GetUnlocked(instance.m_prefab, instance.m_deities[candidateIds[i]].GetUnlockName())) {
                    return candidateIds[i];
                }
            }
        }

        return -1;
    }

    public static bool GetIsStartingMonster( GameObject monsterPrefab )
    { 
        // True if the prefab is a starting monster of any deity in the list.
        for( int deityId = 0; deityId < Get.m_deities.Count; ++deityId )
        {
            if( Get.m_deities[ deityId ].IsStartingMonster( monsterPrefab ) )
            {
                return true;
            }
        } 

        return false;
    }
}
