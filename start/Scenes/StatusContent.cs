// The start: status effects that weapons give: the poison the Axe's blows carry.
using UnityEngine;

public static class StatusContent
{
    // "Poisoned": three seconds, one damage a second, a green tint; it adds nothing to the weapon's cost.
    public static Status Poison()
    {
        GameObject go = Build.Prefab("StatusPoisoned");
        Status status = Build.Add<Status>(go);
        status.m_class = "Poisoned";
        status.m_description = "Poisoned: loses health over time";
        status.m_duration = 3;
        status.m_damage = 1;
        status.m_damageRate = 1;
        status.m_tintColour = Color.green;
        status.m_weaponCost = 0;
        return status;
    }
}
