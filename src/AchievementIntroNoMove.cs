/*
 * On the first level only, checks when the hero battle completes whether the human hero's Player
 * is still in the CutsceneInterruptible state, and unlocks if so.
 */
using System;

public class AchievementDataIntroNoMove : AchievementData { }

[Serializable]
public class AchievementIntroNoMove : AchievementGenericBase<AchievementDataIntroNoMove>
{
    public override void OnSystemLevelStart()
    {
        if (SystemGame.GetLevel() <= 1)
        {
            SystemLevel.GetHeroBattleManager().CallbackOnComplete += CallbackOnHeroBattleComplete;
        }
    }

    private void CallbackOnHeroBattleComplete()
    {
        if (GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(SystemLevel.GetHeroPlayerData()))
        {
            return;
        }

        // If the hero or its object is gone by completion, nothing is unlocked.
        if (SystemLevel.GetHeroPlayerData() == null || SystemLevel.GetHeroPlayerData().GameObject == null)
        {
            return;
        }

        var state = SystemLevel.GetHeroPlayerData().GameObject.GetComponent<Player>().GetState();
        if (state == Player.ePlayerState.CutsceneInterruptible)
        {
            Unlock();
        }
    }
}
