using UnityEngine;

/// <summary>
/// Each head has an attached and a detached entry, A to C; Body is 0.
/// </summary>
enum eBossHydraParts
{
	// Body
	Body,

	// 		Attached Heads
	HeadOnA,
	HeadOnB,
	HeadOnC,

	// 		Detached Heads
	HeadOffA,
	HeadOffB,
	HeadOffC
}
