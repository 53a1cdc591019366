/*
 * Holds one float per player statistic, indexed by the eStat enum, with helpers to set, add to,
 * merge by sum or maximum, clear, and sync each value with a save under prefixed keys.
 */
using UnityEngine;
using System;



[Serializable]
public class PlayerStats
{
	public enum eStat
	{
        GamesStarted,
        GamesCompleted,
        BossAttempts,
		KillsBoss,
		KillsHero,
		KillsMonster,
		DamageHero,
		DamageMonster,
		HitsHero,
		HitsMonster,
		TimeHero,
		TimeMonster,
        TimeTotal,
		DeathsHero,
		DeathsMonster,
		FavourEarned,
        FavourSpent,
		XPEarned,
        XPSpent,
		Level,
        HeroVitality,
        HeroStrength,
        HeroDexterity,
        HeroWisdom,
        HeroCharisma,
        VitaeEarned,
        VitaeSpent,
        GoldEarned,
        GoldSpent,
        EctoplasmEarned,
        EctoplasmSpent,
        EctoplasmEarnedBoss,
        EctoplasmSpentBoss,


		/// <summary>
		/// Count must stay last because it sizes the array and bounds every loop, so new stats go
		/// above it.
		/// </summary>
		Count,
	};

	float[] m_stats = new float[(int)eStat.Count];

	public float	GetStat (eStat stat) 				{ return m_stats[(int)stat]; }
	public float	SetStat (eStat stat, float val)		{ return (m_stats[(int)stat] = val); }
	public float	IncrementStat (eStat stat, float val)	{ return (m_stats[(int)stat] += val); }

	public void	AddStats (PlayerStats rhs)
	{
		for ( int i = 0; i < (int)eStat.Count; ++i )
		{
			m_stats[i] += rhs.m_stats[i];
		}
	}

	public void	MaxStats (PlayerStats rhs)
	{
		for ( int i = 0; i < (int)eStat.Count; ++i )
		{
			m_stats[i] = Mathf.Max(m_stats[i], rhs.m_stats[i]);
		}
	}


	public void	Reset ()
	{
		for ( int i = 0; i < (int)eStat.Count; ++i )
		{
			m_stats[i] = 0;
		}
	}

	public void	Sync (SaveHelper save, string prefix)
	{
		for ( int i = 0; i < (int)eStat.Count; ++i )
		{
			// The key is the prefix plus the enum name, so prefix "P1" with KillsBoss gives
			// "P1KillsBoss", and renaming a member changes its saved key.
			save.Sync(prefix + (eStat) i, ref m_stats[i]);
		}
	}
};
