// values here must remain in the same order as they are in Unity, and we simply cannot compare against these.
public enum eLayers
{
	/// <summary>
	/// Each value equals its Unity layer index, e.g. eWall is 9, so the order is fixed.
	/// </summary>
	eDefault,
	eTransparentFX,
	eIgnoreRaycast,
	eBuiltin3,
	eWater,
	eUI,
	eBuiltin6,
	eBuiltin7,
	eFullScreenEffects,
	eWall,
	eRoomBounds,
	eZones,
	eHiddenRoom,
	eDamage,
	eDamagablePlayer,
	ePlayerDodge,
	ePlayerBase,
	eGUI,
	ePlayerDead,
	eDamageBase,
	eZone,
	ePlayerGhost,
	eProp,
	eNoPause,
	eWallBase,
	eDamagableProp,
	eSafetyDetector
}
