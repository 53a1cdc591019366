/*
 * Runs a one-off battle between heroes. StartHeroBattle spawns or reuses a hero for each active
 * player, shuffles them, gives each one a pose from per-quadrant pools and fills the room with
 * props. It then starts CoroutineStartHeroBattle, which plays intro music and a narration line
 * chosen from labels gathered during setup, sweeps a spotlight across the heroes and hands control
 * back to them. OnPlayerKilled counts the living heroes; once at most one is left,
 * OnHeroBattleOver starts CoroutineHeroBattleOver, which plays an outro line, raises ghosts and
 * marks the battle complete. m_poseWorkingData, m_narrationLabels, m_room and the two tracked
 * clips are shared by all these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class HeroBattleManager
{
	public enum eQuadrant
	{
		Left,
		Right,
		Top,
		Bottom
	};

	/// <summary>
	/// Used only when m_clockwisePortraitOrder is set: the spotlight loop's counter (0 to 3)
	/// indexes this array, so it must keep exactly four entries.
	/// </summary>
	static readonly eQuadrant[] CLOCKWISE_QUADRANT_ORDER = { eQuadrant.Left, eQuadrant.Top, eQuadrant.Right, eQuadrant.Bottom };

	/// <summary>
	/// Animation events with this method name carry a narration label in their string parameter,
	/// which SetupHeroPose adds to m_narrationLabels.
	/// </summary>
	const string MSG_ANIMNARR = "AnimNarr";

	[Serializable]
	public class NarrationLabels
	{
		public string[] m_labels;
	}

	/// <summary>
	/// One entry per hero whose pose setup succeeded. Later steps read it to count living heroes,
	/// order portraits by quadrant, toggle shadow effects, spawn fight effects and raise ghosts.
	/// </summary>
	class HeroBattlePoseWorkingData
	{
		public HeroBattlePose m_pose;
		public PlayerData m_playerData;
		public eQuadrant m_quadrant;
	}

	[SerializeField] SpawnGroup m_heroBattleScenes;
	[SerializeField] bool m_enabled;
	[SerializeField] bool m_clockwisePortraitOrder;
	/// <summary>
	/// The spotlight sequence always budgets four of these, shared out among the active players:
	/// with 1.5 and three players, each hero gets 1.5 * 4 / 3 = 2 seconds.
	/// </summary>
	[SerializeField] float m_timePerCharacter = 1.5f;
	[Tooltip( "Time after characters shown before end of dialog" )]
	[SerializeField] float m_timeClimax = 2.25f;
	[Tooltip( "Time after dialog finishes before fight shows and music ends" )]
	[SerializeField] float m_timeFight = 0.25f;
	[Tooltip( "Time after fight shows before characters can move" )]
	[SerializeField] float m_timePlayersMove = 1f;
	[SerializeField] Vector2 m_nameTextOffset = Vector2.zero;

	/// <summary>
	/// Skips most intro waits in any build, but some waits are skipped only when this is set and
	/// the build is a debug build.
	/// </summary>
	[SerializeField] bool m_debugFastIntro;

	[SerializeField] GameObject m_prefabSpotlight;
	[SerializeField] GameObject m_prefabFlashFadeIn;
	[SerializeField] GameObject m_prefabFight;
	[SerializeField] GameObject m_prefabNameText;

	[SerializeField] Status m_winnerStatus;

	[SerializeField] AudioCue m_audioMusicIntro;
	[SerializeField] AudioCue m_audioMusicClimax;
	[SerializeField] AudioCue m_audioMusicBattle;
	[SerializeField] AudioCue m_audioBattleOverMusicInSound;

	[SerializeField] HeroBattleNarration m_narration;
	[SerializeField] AudioClip[] m_narrationOutro;
	/// <summary>
	/// Evaluated with time running from minus the clip length up to zero, so its keys should cover
	/// that negative range.
	/// </summary>
	[SerializeField] AnimationCurve m_narrationVolumeCurve = new AnimationCurve();

	[Range(0f, 1f)]
	[SerializeField] float m_narrationOutroVolume = 1f;

	/// <summary>
	/// Set true in StartHeroBattle and false only at the very end of CoroutineHeroBattleOver.
	/// </summary>
	bool m_active;
	/// <summary>
	/// Set at the end of the battle and never cleared by any method here, so
	/// GetShouldStartHeroBattle returns false from then on.
	/// </summary>
	bool m_complete;
	List<HeroBattlePoseWorkingData> m_poseWorkingData = new List<HeroBattlePoseWorkingData>();
	/// <summary>
	/// Clips already handed to a hero, so that poses with four or more animations avoid repeating
	/// one.
	/// </summary>
	List<exSpriteAnimClip> m_usedAnimations = new List<exSpriteAnimClip>();

	/// <summary>
	/// Labels gathered from the scene, the poses and animation events; they decide which intro
	/// narration lines may be picked.
	/// </summary>
	HashSet<string> m_narrationLabels = new HashSet<string>();

	Room m_room;
	HeroBattleScene m_activeScene;

	/// <summary>
	/// Both clips are tracked only so OnPause, OnUnpause and OnDestroy can pause and unpause them.
	/// </summary>
	AudioClip m_introNarration;
	AudioClip m_music;

	public System.Action CallbackOnHeroBattleStart;
	public System.Action<PlayerData, DamageInfo> CallbackOnPlayerKilled;
	public System.Action CallbackOnComplete;

	public bool GetActive()
	{
		return m_active;
	}


	/// <summary>
	/// True on level 1 when enabled (in the editor only inside the scene named SceneGame) or when
	/// the debug flag forces it. In every case it is false in challenge mode, attract mode, a
	/// tutorial match or after a battle has completed.
	/// </summary>
	public bool GetShouldStartHeroBattle()
	{
		return ( ( SystemGame.GetLevel() == 1 && m_enabled && ( !Application.isEditor || SceneManager.GetActiveScene().name == "SceneGame" ) ) || Singleton<SystemDebug>.Get.m_debugHeroBattle )
			&& !SystemMenu.GetChallengeMode() && !SystemMenu.GetAttractMode() && !SystemGame.GetIsTutorialMatch() && !m_complete;
	}


	/// <summary>
	/// Counts the heroes from the posed list who are alive at the time of the call. With one or
	/// none left it returns the last-death animation, otherwise the regular one.
	/// </summary>
	public exSpriteAnimClip GetHeroDeathAnim()
	{
		int alivePlayers = 0;
		if( m_poseWorkingData != null )
		{
			foreach( var poseData in m_poseWorkingData )
			{
				if( poseData.m_playerData.IsAlive )
				{
					++alivePlayers;
				}
			}
		}

		if( alivePlayers <= 1 )
        {
			return Singleton<Constants>.Get.m_heroBattleLastDeathAnim;
		}

		return Singleton<Constants>.Get.m_heroBattleDeathAnim;
	}


	/// <summary>
	/// Duplicate labels are ignored, so adding the same label twice has no effect.
	/// </summary>
	public void AddNarrationLabel( string label )
	{
		if( !m_narrationLabels.Contains( label ) )
		{
			m_narrationLabels.Add( label );
		}
	}


	/// <summary>
	/// Null label sets or empty arrays are ignored; the union merges the labels without duplicates.
	/// </summary>
	public void AddNarrationLabels( NarrationLabels labels )
	{
		if( labels != null && labels.m_labels != null && labels.m_labels.Length > 0 )
		{
			m_narrationLabels.UnionWith( labels.m_labels );
		}
	}


	/// <summary>
	/// Only marks the room as holding content; the battle's own objects are spawned later in
	/// StartHeroBattle.
	/// </summary>
	public void SpawnRoomContent( Room room, Environment environment )
	{
		room.m_hasContent = true;
	}


	public void StartHeroBattle( GameObject prefabHero, Room rootRoom, EffectFlicker flicker, GameObject levelName )
	{
		m_room = rootRoom;
		m_active = true;

		// Running from the editor with no players gives every slot a random deity and a bot, so
		// the battle can start without the menus.
		if( Application.isEditor )
		{
			if( SystemPlayers.GetNumActivePlayers() == 0 )
			{
				for( int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i )
				{
					SystemPlayers.GetPlayer( i ).SetDeity( SystemDeity.GetDeities()[UnityEngine.Random.Range( 0, SystemDeity.GetDeities().Count )] );
					Singleton<SystemPlayers>.Get.AssignBot( i );
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Ordering and spawning the heroes

		List<PlayerData> activePlayers = new List<PlayerData>();

		for( int playerIndex = 0; playerIndex < SystemPlayers.GetMaxPlayers(); ++playerIndex )
		{
			PlayerData playerData = SystemPlayers.GetPlayer( playerIndex );
			if( playerData.IsActiveNonTemporary )
			{
				// Players who are not yet heroes, or whose object is gone, get a freshly spawned
				// hero placed in a cutscene. Existing heroes are reused.
				if( !playerData.IsHero || playerData.GameObject == null )
				{
					GameObject player = ExtentionsMethodsPool.Spawn( prefabHero );
					player.GetComponent<Player>().InitAsPlayer( playerData );
					player.GetComponent<Player>().StartCutscene( true, true );
				}

				activePlayers.Add( playerData );
				playerData.GameObject.GetComponent<Health>().ChangeHealth( Singleton<SystemPlayers>.Get.GetHeroInitialHealth() );
			}
		}

		// Shuffled so that the order of pose and quadrant assignment, and so which player gets the
		// first pool's pose, differs each battle.
		activePlayers.Shuffle();

		//////////////////////////////////////////////////////////////////////////
		// Set up spawn data for the poses, divide it up into quadrants

		m_activeScene = m_heroBattleScenes.GetObject().GetComponent<HeroBattleScene>();
		if( SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_debugHeroBattle )
		{
			// A debug override replaces the scene picked from m_heroBattleScenes.
			if( Singleton<SystemDebug>.Get.m_debugHeroBattleOverride != null )
				m_activeScene = Singleton<SystemDebug>.Get.m_debugHeroBattleOverride;
		}

		AddNarrationLabels( m_activeScene.m_narrationLabels );

		SpawnGroup poseSpawn = m_activeScene.GetPoses();
		if( poseSpawn == null && SystemDebug.ErrorsEnabled )
		{
			Debug.LogError( "No poses set" );
		}

		// Two pools per quadrant, indexed by the eQuadrant value. The first holds the poses
		// allowed as the first pick: only primary poses when the scene's m_alwaysChoosePrimary is
		// set, otherwise all of them. The second holds only non-primary poses.
		SpawnGroup.SpawnGroupList[] quadrantsSpawnAreaOnly = new SpawnGroup.SpawnGroupList[4] { new SpawnGroup.SpawnGroupList(), new SpawnGroup.SpawnGroupList(), new SpawnGroup.SpawnGroupList(), new SpawnGroup.SpawnGroupList() };
		SpawnGroup.SpawnGroupList[] quadrantsSpawnAreaAndFlip = new SpawnGroup.SpawnGroupList[4] { new SpawnGroup.SpawnGroupList(), new SpawnGroup.SpawnGroupList(), new SpawnGroup.SpawnGroupList(), new SpawnGroup.SpawnGroupList() };

		foreach( SpawnItem item in poseSpawn.m_items )
		{
			if( item.m_object == null )
				continue;

			HeroBattlePose pose = item.m_object.GetComponent<HeroBattlePose>();
			if( pose == null )
				continue;

			for( int quadrant = 0; quadrant < 4; ++quadrant )
			{
				Rect area = pose.GetSpawnArea( (eQuadrant)quadrant );
				// A spawn area sitting at the origin counts as no area, so a pose is pooled only
				// for the quadrants where it has a non-zero position.
				if( area.x != 0 || area.y != 0 ) // No area for this quadrant
				{
					if( !pose.m_primary )
					{
						quadrantsSpawnAreaAndFlip[quadrant].Add( item );
					}
					if( !m_activeScene.m_alwaysChoosePrimary || pose.m_primary )
					{
						quadrantsSpawnAreaOnly[quadrant].Add( item );
					}
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Spawning the poses

		bool hasSpawnedPrimaryPose = false;

		if( SystemDebug.ErrorsEnabled && (activePlayers.Count != SystemPlayers.GetNumActivePlayers()) )
		{
			Debug.LogError( "Hero Battle manager- NumActivePlayers != activePlayer count" );
		}

		// Each player takes the quadrant this iterator points to. It serves both as the array
		// index and, cast through int, as the eQuadrant for the pose, and it advances once per
		// player.
		ShuffledIndex quadrantIterator = new ShuffledIndex( 4 );

		for( int activePlayerIndex = 0; activePlayerIndex < activePlayers.Count; ++activePlayerIndex )
		{
			GameObject poseObj = null;

			// Only the first pose that spawns successfully comes from the first pool. After that,
			// every player draws from the non-primary pool.
			if( !hasSpawnedPrimaryPose )
			{
				poseObj = quadrantsSpawnAreaOnly[quadrantIterator].GetObject();
				hasSpawnedPrimaryPose = ( poseObj != null );
			}

			// If no primary spawned or there were no primary poses, spawn another pose
			if( poseObj == null )
			{
				poseObj = quadrantsSpawnAreaAndFlip[quadrantIterator].GetObject();
			}

			// A pose may be listed under several quadrants, so it is removed from all eight lists
			// to keep it from being used twice.
			if( poseObj != null )
			{
				// Remove the pose from future selection
				for( int quad = 0; quad < 4; ++quad )
				{
					quadrantsSpawnAreaOnly[quad].Remove( poseObj );
					quadrantsSpawnAreaAndFlip[quad].Remove( poseObj );
				}
			}

			if( !activePlayers.IsIndexValid( activePlayerIndex ) )
			{
				string message = "HeroBattleManager Invalid Player Id" + activePlayerIndex + ".\n NumActivePlayers: " + SystemPlayers.GetNumActivePlayers() + " activePlayer.Count: " + activePlayers.Count;
				throw new Exception( message );
			}

			// A null poseObj is still passed on; SetupHeroPose logs it and returns, so that player
			// gets no pose or working data.
			SetupHeroPose( poseObj, activePlayers[activePlayerIndex], (eQuadrant)(int)quadrantIterator );
			quadrantIterator.Next();

			// Invoked once per player inside this loop, not once per battle.
			if( CallbackOnHeroBattleStart != null )
			{
				CallbackOnHeroBattleStart();
			}
		}

		// The scene object is placed at the room's position with z forced to 0.
		m_room.SpawnInRoom( m_activeScene.gameObject, m_room.transform.position.WithZ( 0 ) );

		// Each constraint's bounds, moved to its world position, is registered with the room so
		// later prop spawning keeps clear of the scene.
		SpawnConstraints[] constraints = m_activeScene.gameObject.GetComponentsInChildren<SpawnConstraints>( true );
		for( int i = 0; i < constraints.Length; ++i )
		{
			var boundRect = constraints[i].GetBoundsRect();
			boundRect.center += (Vector2)constraints[i].transform.position;
			m_room.AddPropRect( boundRect );
		}

		//The scene is finalised, do the actual item spawning
		if (m_activeScene.m_propsFeature != null)
			m_room.SpawnProps(m_activeScene.m_propsFeature, Mathf.RoundToInt(m_activeScene.m_maxFeatureProps.GetRandom()));

		if (m_activeScene.m_propsLarge != null)
			m_room.SpawnProps(m_activeScene.m_propsLarge, Mathf.RoundToInt(m_activeScene.m_maxLargeProps.GetRandom()));
		else
			m_room.SpawnProps(SystemLevel.GetEnvironment().GetPropsLarge(), Mathf.RoundToInt(m_room.m_maxLargeProps.GetRandom()));

		if (m_activeScene.m_propsSmall != null)
			m_room.SpawnProps(m_activeScene.m_propsSmall, Mathf.RoundToInt(m_activeScene.m_maxSmallProps.GetRandom()));
		else
			m_room.SpawnProps(SystemLevel.GetEnvironment().GetPropsSmall(), Mathf.RoundToInt(m_room.m_maxSmallProps.GetRandom()));

		if (m_activeScene.m_propsDecal != null)
			m_room.SpawnProps(m_activeScene.m_propsDecal, Mathf.RoundToInt(m_activeScene.m_maxDecalProps.GetRandom()));
		else
			m_room.SpawnProps(SystemLevel.GetEnvironment().GetPropsDecal(), Mathf.RoundToInt(m_room.m_maxDecalProps.GetRandom()));


		// This class is a plain serializable object rather than a component, so the intro
		// coroutine runs on the SystemLevel singleton.
		Singleton<SystemLevel>.Get.StartCoroutine( CoroutineStartHeroBattle( m_activeScene, prefabHero, rootRoom, flicker, levelName ) );
	}


	/// <summary>
	/// Places one hero on a pose in the given quadrant, freezes the hero in a cutscene animation
	/// and records the working data. Any failed check logs an error and returns before anything is
	/// recorded.
	/// </summary>
	void SetupHeroPose( GameObject poseObj, PlayerData playerData, eQuadrant quadrant )
	{
		if( poseObj == null )
		{
			Debug.LogError( "Not enough poses set up, couldn't spawn all the heroes" );
			return;
		}

		if( playerData == null || playerData.GameObject == null )
		{
			Debug.LogError( "Couldn't set up hero pose, player not spawned yet" );
			return;
		}

		Player player = playerData.GameObject.GetComponent<Player>();

		// A pose entry may be a SpawnGroup, in which case a concrete pose is picked from that
		// group.
		SpawnGroup poseSpawnGroup = poseObj.GetComponent<SpawnGroup>();
		if( poseSpawnGroup != null )
		{
			poseObj = poseSpawnGroup.GetObject();
		}

		if( poseObj == null )
		{
			Debug.LogError( "Null pose in pose group" );
			return;
		}

		HeroBattlePose heroPose = poseObj.GetComponent<HeroBattlePose>();
		if( heroPose == null )
		{
			Debug.LogError( "Null pose in pose group" );
			return;
		}

		GameObject spawnedObj = null;

		Rect spawnArea = heroPose.GetSpawnArea( quadrant );
		// A random point inside the quadrant's area, passed through Snap(1.0f) and offset from the
		// room's position.
		Vector2 position = new Vector2( UnityEngine.Random.Range( spawnArea.xMin, spawnArea.xMax ), UnityEngine.Random.Range( spawnArea.yMin, spawnArea.yMax ) ).Snap( 1.0f );
		spawnedObj = m_room.SpawnInRoom( heroPose.gameObject, m_room.transform.position.WithZ( 0 ) + (Vector3)position );

		// If the spawn fails, the pose is placed at the room origin instead, so the hero still
		// gets a pose object.
		if( spawnedObj == null ) // Problem with the spawn
		{
			Debug.LogError( "Failed to spawn hero, check spawn constraints are alright" );
			spawnedObj = m_room.SpawnInRoom( heroPose.gameObject, m_room.transform.position.WithZ( 0 ) );
		}

		// Add the constraints to the spawned room
		SpawnConstraints[] constraints = spawnedObj.GetComponentsInChildren<SpawnConstraints>( true );
		for( int i = 0; i < constraints.Length; ++i )
		{
			var boundRect = constraints[i].GetBoundsRect();
			boundRect.center += (Vector2)constraints[i].transform.position;
			m_room.AddPropRect( boundRect );
		}

		if( heroPose.GetFlip( quadrant ) )
		{
			// A flipped pose is mirrored, and the hero below is turned to face left to match.
			spawnedObj.transform.localScale = Constants.SCALE_FLIPPED;
		}

		{
			PlayerMovement move = player.GetComponent<PlayerMovement>();
			move.SetDirection( heroPose.GetFlip( quadrant ) ? -Vector2.right : Vector2.right );
			// The zero input override keeps the hero still until the intro coroutine calls
			// ResetInputOverride.
			move.SetInputOverride( Vector2.zero );
			player.transform.position = spawnedObj.transform.position;
		}

		{
			if( heroPose.m_animations != null && heroPose.m_animations.Count > 0 )
			{
				//Try to get a random animation 20 times.
				for( int i = 0; i < 20; ++i )
				{
					exSpriteAnimClip anim = heroPose.m_animations[UnityEngine.Random.Range( 0, heroPose.m_animations.Count )];
					if( heroPose.m_animations.Count < 4 || m_usedAnimations.Exists( item => { return item == anim; } ) == false )
					{
						m_usedAnimations.Add( anim );
						// Starting at a random point in the clip keeps heroes that share an
						// animation out of step.
						player.StartCutscene( anim, true, UnityEngine.Random.Range( 0f, anim.length ) );

						for( int eventIndex = 0; eventIndex < anim.eventInfos.Count; ++eventIndex )
						{
							if( anim.eventInfos[eventIndex].methodName == MSG_ANIMNARR )
							{
								AddNarrationLabel( anim.eventInfos[eventIndex].stringParam );
							}
						}
						break;
					}
				}
			}
			else
			{
				// With no animations the hero gets a null cutscene and a warning, but only when
				// debug is enabled.
				if( SystemDebug.Enabled )
				{
					player.StartCutscene( (exSpriteAnimClip)null, true, 0f );
					Debug.LogWarning( "No animations specified in a hero battle pose: " + heroPose.ToString() );
				}
			}

			player.PlayUnityAnimation( heroPose.m_unityAnimation );
		}

		// Added only after every check has passed, so heroes whose setup failed are left out of
		// the spotlight, effect and ghost loops.
		m_poseWorkingData.Add( new HeroBattlePoseWorkingData() { m_pose = heroPose, m_playerData = playerData, m_quadrant = quadrant } );

		AddNarrationLabels( heroPose.m_narrationLabels );
	}


	public void OnPlayerKilled( Player killed, DamageInfo damage )
	{
		// The death is recorded first so that the scan below no longer counts the killed player as
		// alive.
		PlayerData killedData = killed.GetPlayerData();
		killedData.OnPlayerDied();

		int aliveCount = 0;
		PlayerData aliveData = null;
		// Scans player slots 0 to 3 rather than the posed list. aliveData ends up as the last
		// living hero found.
		for( int playerIndex = 0; playerIndex < 4; ++playerIndex )
		{
			PlayerData data = SystemPlayers.GetPlayer( playerIndex );

			if( data.IsActive && data.IsHero && data.IsAlive )
			{
				++aliveCount;
				aliveData = data;
			}
		}

		bool isSecretFifthPlayerHeroBattle = false;

		// No hero left alive means the killer also died. The killed player is then treated as the
		// survivor so the end sequence can run, and the error is logged afterwards.
		if( aliveData == null )
		{
			aliveData = killedData;
			isSecretFifthPlayerHeroBattle = true;
		}

		// Receives the sole survivor, or the killed player when nobody survives.
		Singleton<SystemLevel>.Get.HeroBattleSetHeroPlayerData( aliveData );

		if( CallbackOnPlayerKilled != null )
		{
			CallbackOnPlayerKilled( killedData, damage );
		}

		// Also covers zero alive players. Callbacks and the end sequence run before the error
		// below, which is logged rather than thrown so the killed player's death still completes.
		if( aliveCount <= 1 )
		{
			OnHeroBattleOver( aliveData );
		}

		if( isSecretFifthPlayerHeroBattle )
		{
			Debug.LogError( "Hero Battle: All heroes killed!" );
		}
	}


	/// <summary>
	/// The invincibility tag "HeroBattleEnd" is cleared with the same tag at the end of
	/// CoroutineHeroBattleOver. CallbackOnComplete runs before the survivor's cutscene starts.
	/// </summary>
	void OnHeroBattleOver( PlayerData aliveHero )
	{
		Player player = aliveHero.GameObject.GetComponent<Player>();
		player.GetHealthComponent().StartInvincibility( "HeroBattleEnd" );

		if( CallbackOnComplete != null )
		{
			CallbackOnComplete();
		}

		player.StartCutscene( false, false );

		Singleton<SystemLevel>.Get.StartCoroutine( CoroutineHeroBattleOver( aliveHero, player ) );
	}


	/// <summary>
	/// After initialDelay, plays the clip and scales its volume by the curve each frame. Time
	/// starts at minus the clip length and rises to zero: for a 10 s clip the curve is read from
	/// -10 to 0.
	/// </summary>
	IEnumerator CoroutineIntroDialog( AudioClip clip, float initialDelay )
	{
		yield return Wait.ForTime( initialDelay );

		m_introNarration = clip;
		SystemAudio.Play( clip ); // Don't store the AudioSource here, we don't want to fade it out.

		if( clip != null && m_introNarration != null )
		{
			// The starting volume is read once, so each frame sets the curve's factor times that
			// base instead of compounding.
			float initialVolume = SystemAudio.GetClipVolume( m_introNarration );
			float m_time = -clip.length;
			while( m_introNarration != null && m_time < 0 )
			{
				m_time += Time.deltaTime;
				SystemAudio.SetClipVolume( m_introNarration, initialVolume * m_narrationVolumeCurve.Evaluate( m_time ) );
				yield return Wait.ForEndOfFrame();
			}
		}
	}

	public void OnDestroy()
	{
		// Unregistering and unpausing here keeps the clips from being left paused if this is torn
		// down mid-intro.
		Singleton<SystemTime>.Get.UnregisterPauseCallbacks( OnPause, OnUnpause );

		SystemAudio.UnPause( m_introNarration );
		SystemAudio.UnPause( m_music );
	}

	/// <summary>
	/// Starts the climax music 6.8 s before totalTime. With totalTime 12.25 it waits 5.45 s.
	/// </summary>
	IEnumerator CoroutineOutroMusic( float totalTime )
	{
		yield return Wait.ForTime( totalTime - 6.8f );

		AudioSource music = SystemMain.PlayMusic( m_audioMusicClimax, 3.8f );
		if( music != null )
		{
			m_music = music.clip;
		}
	}

	/// <summary>
	/// Registered at the start of the intro and unregistered once the battle music starts, so only
	/// the intro audio follows game pauses.
	/// </summary>
	void OnPause()
	{
		SystemAudio.Pause( m_introNarration );
		SystemAudio.Pause( m_music );
	}


	void OnUnpause()
	{
		SystemAudio.UnPause( m_introNarration );
		SystemAudio.UnPause( m_music );
	}


	/// <summary>
	/// Drives the whole intro on fixed timings: music, narration choice, spotlight per hero, fight
	/// message, then hands control back to the heroes and spawns their fight effects once each
	/// leaves the cutscene.
	/// </summary>
	IEnumerator CoroutineStartHeroBattle( HeroBattleScene heroBattleScene, GameObject prefabHero, Room rootRoom, EffectFlicker flicker, GameObject levelName )
	{
		//////////////////////////////////////////////////////////////////////////
		// Animate in spotlights

		Singleton<SystemTime>.Get.RegisterPauseCallbacks( OnPause, OnUnpause );

		// Wait until everything is ready to start
		yield return Wait.ForEndOfFrame();

		// Hide all the particle effects
		foreach( HeroBattlePoseWorkingData poseData in m_poseWorkingData )
		{
			// Shadow effects stay hidden until the heroes are released, when MsgShowShadowEffects
			// is broadcast.
			poseData.m_playerData.GameObject.BroadcastMessage( "MsgHideShadowEffects" );
		}

		if( !m_debugFastIntro )
		{
			yield return Wait.ForTime( 0.2f );
		}

		// Start intro music
		{
			AudioSource music = SystemMain.PlayMusic( m_audioMusicIntro, 0f );
			if( music != null )
			{
				m_music = music.clip;
			}
		}

		// Unlike the waits guarded only by m_debugFastIntro, this one is skipped only in a debug
		// build with fast intro set.
		if( !UnityEngine.Debug.isDebugBuild || !m_debugFastIntro )
		{
			yield return Wait.ForTime( 1f );
		}

		//////////////////////////////////////////////////////////////////////////
		// Setting up the dialog

		AudioClip dialogueClip = null;
		// Each line is considered only if it has not been seen yet, or on a forced pass. The local
		// named seen marks a line as eligible when it has no labels or shares a label with
		// m_narrationLabels. If the first pass finds nothing, forceAllClips makes a second pass
		// over every line and clears the seen flags of the eligible ones.
		List<HeroBattleNarrationLine> options = new List<HeroBattleNarrationLine>( 100 );
		bool forceAllClips = false;

		while( dialogueClip == null && m_narration != null )
		{
			// Choose a line to say
			for( int lineIdx = 0; lineIdx < m_narration.GetLines().Count; ++lineIdx )
			{
				HeroBattleNarrationLine line = m_narration.GetLines()[lineIdx];

				bool seen = false;
				if( !SystemGame.GetHeroBattleIntroDialogSeen( lineIdx ) || forceAllClips )
				{
					if( line.m_labels.Length == 0 ) // Default line, available always
					{
						seen = true;
					}
					else
					{
						for( int labelIdx = 0; labelIdx < line.m_labels.Length; ++labelIdx )
						{
							if( m_narrationLabels.Contains( line.m_labels[labelIdx] ) )
							{
								seen = true;
								break;
							}
						}
					}
				}

				if( seen )
				{
					options.Add( line );

					if( forceAllClips )
					{
						SystemGame.SetHeroBattleIntroDialogSeen( lineIdx, false );
					}
				}
			}

			if( options.Count <= 0 )
			{
				forceAllClips = true;
			}
			else
			{
				HeroBattleNarrationLine line = options[UnityEngine.Random.Range( 0, options.Count )];
				dialogueClip = line.m_clip;
				// The chosen line is found again by reference so its seen flag can be set by
				// index.
				int clipIdx = m_narration.GetLines().FindIndex( delegate ( HeroBattleNarrationLine match ) { return match == line; } );
				SystemGame.SetHeroBattleIntroDialogSeen( clipIdx, true );
			}
		}

		float dialogLength = 0.0f;
		if( dialogueClip != null )
		{
			dialogueClip.LoadAudioData();
			dialogLength = dialogueClip.length;
		}

		// With the defaults, 1.5 * 4 + 2.25 = 8.25, plus 2 outside the fast debug intro = 10.25 s.
		float fightAvailableTime = m_timePerCharacter * 4f + m_timeClimax;
		if( !UnityEngine.Debug.isDebugBuild || !m_debugFastIntro )
		{
			fightAvailableTime += 2;
		}

		// Example: a 12 s dialog gives 1.75, so the dialog starts at once and the name removal
		// waits 1.75 s. An 8 s dialog gives -2.25, so the dialog is delayed 2.25 s and ends with
		// the window. Music: max(12, 10.25) + 0.25 = 12.25.
		float climaxMusicNeededAt = dialogLength - fightAvailableTime;

		// Start playing dialog
		Singleton<SystemLevel>.Get.StartCoroutine( CoroutineIntroDialog( dialogueClip, ( climaxMusicNeededAt < 0f ) ? -climaxMusicNeededAt : 0f ) );

		// Fire climax music on schedule, ensuring the event 'fires' at the end of the audio.
		Singleton<SystemLevel>.Get.StartCoroutine( CoroutineOutroMusic( Mathf.Max( dialogLength, fightAvailableTime ) + m_timeFight ) );

		// Wait for the intro narration to start
		if( !UnityEngine.Debug.isDebugBuild || !m_debugFastIntro )
		{
			yield return Wait.ForTime( 1f );
		}


		//////////////////////////////////////////////////////////////////////////
		// Wait until the end of the dialog to remove the names
		if( !UnityEngine.Debug.isDebugBuild || !m_debugFastIntro )
		{
			// A negative value means the dialog was delayed instead, so there is nothing extra to
			// wait here.
			yield return Wait.ForTime( ( climaxMusicNeededAt > 0f ) ? climaxMusicNeededAt : 0f );
		}

		// Remove the level name text if it is still there
		if( levelName != null )
		{
			UnityEngine.Object.Destroy( levelName );
		}

		if( !UnityEngine.Debug.isDebugBuild || !m_debugFastIntro )
		{
			yield return Wait.ForTime( 1f );
		}


		//////////////////////////////////////////////////////////////////////////
		// Showing the spotlights

		flicker.gameObject.SetActive( false );

		GameObject spotlight = ExtentionsMethodsPool.Spawn( m_prefabSpotlight, new Vector3( 0, 0, -100 ) );
		AnimStateMachine anim = spotlight.GetComponent<AnimStateMachine>();

		// Get the sequence info
		float animateInTime = anim.GetStateTransitionTime( "In" );
		float animateOutTime = anim.GetStateTransitionTime( "Out" );

		// Go through the characters in order
		for( int playerIndex = 0; playerIndex < 4; ++playerIndex )
		{
			PlayerData playerData = null;
			if( m_clockwisePortraitOrder )
			{
				HeroBattlePoseWorkingData data = m_poseWorkingData.Find( delegate ( HeroBattlePoseWorkingData pose )
				{
					return pose.m_quadrant == CLOCKWISE_QUADRANT_ORDER[playerIndex];
				} );
				if( data != null ) playerData = data.m_playerData;
			}
			else
			{
				playerData = SystemPlayers.GetPlayer( playerIndex );
			}

			if( playerData == null || !playerData.IsActive || !playerData.IsAlive )
				continue;

			// Animate spotlight in on character
			spotlight.transform.position = playerData.GameObject.transform.position.WithZ( spotlight.transform.position.z );
			anim.SetState( "In" );

			if( !m_debugFastIntro )
			{
				yield return Wait.ForTime( animateInTime );
			}

			// Spawn name text
			float timeShown = m_timePerCharacter * 4 / SystemPlayers.GetNumActivePlayers();
			GameObject nameTextObj = ExtentionsMethodsPool.Spawn( m_prefabNameText, spotlight.transform.position.WithZ( -90 ) + (Vector3)m_nameTextOffset );
			

			nameTextObj.GetComponent<HeroBattleNameText>().Initialise( playerData.Name, timeShown - animateInTime - animateOutTime );
			

			if( !m_debugFastIntro )
			{
				// Wait for name text to show
				yield return Wait.ForTime( timeShown - animateInTime - animateOutTime );
			}

			// Animate spotlight out
			anim.SetState( "Out" );
			if( !m_debugFastIntro )
			{
				yield return Wait.ForTime( animateOutTime );
			}
		}

		// The flash and Fight prefabs are skipped entirely in fast intro mode.
		if( !m_debugFastIntro )
		{
			// Spawn style in Fight message
			GameObject flashFade = ExtentionsMethodsPool.Spawn( m_prefabFlashFadeIn, new Vector3( 0, 0, -100 ) );
			GameObject messageFight = ExtentionsMethodsPool.Spawn( m_prefabFight );
		}

		// The single spotlight is reused for every hero and returned to the pool only after the
		// loop.
		ExtentionsMethodsPool.Despawn( spotlight );

		// Spawn flickers
		flicker.gameObject.SetActive( true );
		flicker.PlaySpawnAnim();

		if( Singleton<SystemLevel>.HasInstance() )
		{
			SystemLevel.GetGUI().Hide( "HeroBattle", false );
		}

		// The three waits run one after another: climax, then fight, then the delay before the
		// heroes may move.
		yield return Wait.ForTime( m_timeClimax );


		//////////////////////////////////////////////////////////////////////////
		// Allowing the player to move
		yield return Wait.ForTime( m_timeFight );

		yield return Wait.ForTime( m_timePlayersMove );

		// Each posed hero leaves the cutscene on its next action, gets input back and has its
		// shadow effects shown again.
		foreach( HeroBattlePoseWorkingData poseData in m_poseWorkingData )
		{
			poseData.m_playerData.GameObject.GetComponent<Player>().EndCutsceneOnAction();
			poseData.m_playerData.GameObject.GetComponent<PlayerMovement>().ResetInputOverride();
			poseData.m_playerData.GameObject.BroadcastMessage( "MsgShowShadowEffects" );
		}


		// Show HUD and start battle music
		if( Singleton<SystemLevel>.HasInstance() )
		{
			SystemLevel.GetGUI().Show( "HeroBattle" );
		}

		SystemMain.PlayMusic( m_audioMusicBattle, 0f );

		// From here on, game pauses no longer pause the tracked intro clips.
		Singleton<SystemTime>.Get.UnregisterPauseCallbacks( OnPause, OnUnpause );

		// A copy, so the removals below leave m_poseWorkingData intact for the battle-over ghosts.
		// Polls every frame and spawns each pose's m_spawnOnFight effects once that hero leaves
		// the CutsceneInterruptible state. Iterating backwards keeps RemoveAt from skipping
		// entries.
		List<HeroBattlePoseWorkingData> spawningPoses = new List<HeroBattlePoseWorkingData>( m_poseWorkingData );

		while( spawningPoses.Count > 0 )
		{
			for( int poseIdx = spawningPoses.Count - 1; poseIdx >= 0; --poseIdx )
			{
				HeroBattlePoseWorkingData current = spawningPoses[poseIdx];
				if( current.m_playerData.GameObject == null )
				{
					// Player has probably died before launching the effects, just remove it.
					spawningPoses.RemoveAt( poseIdx );
				}
				else if( current.m_playerData.GameObject.GetComponent<Player>().GetState() != Player.ePlayerState.CutsceneInterruptible )
				{
					// Do the spawning as soon as we reach the control state
					foreach( DamageEffectData effectData in current.m_pose.m_spawnOnFight )
					{
						GameObject effectObj = current.m_playerData.GameObject.GetComponent<Player>().SpawnEffect( effectData );
						if( effectObj != null )
						{
							// Parenting to the room while keeping the world position stops the
							// effects from following the hero.
							effectObj.transform.SetParent( m_room.transform, true );
						}
					}
					spawningPoses.RemoveAt( poseIdx );
				}
			}

			yield return Wait.ForEndOfFrame();
		}
	}


	/// <summary>
	/// Stops the music, picks an unseen outro line (resetting the seen flags once all are used),
	/// frees the winner, then uses slow-mo to raise ghosts for the dead heroes. The battle is
	/// marked complete only at the end.
	/// </summary>
	IEnumerator CoroutineHeroBattleOver( PlayerData heroData, Player heroPlayer )
	{
		SystemAudio.StopMusic( 0.2f );

		yield return Wait.ForTime( 1.9f ); // Give extra time for the player

		AudioSource audioSource = null;
		// Play the forfeit dialogue
		if( m_activeScene != null )
		{
			List<AudioClip> lines = new List<AudioClip>();
			for( int i = 0; i < m_narrationOutro.Length; i++ )
			{
				if( !SystemGame.GetHeroBattleOutroDialogSeen( i ) )
					lines.Add( m_narrationOutro[i] );
			}
			if( lines.Count == 0 )
			{
				// Seen all lines, clear seen status and add all lines to choose from
				SystemGame.ClearHeroBattleOutroDialogSeen();
				lines.AddRange( m_narrationOutro );
			}

			AudioClip line = lines[UnityEngine.Random.Range( 0, lines.Count )];
			// The chosen clip is matched by reference to find which index to mark as seen.
			SystemGame.SetHeroBattleOutroDialogSeen( System.Array.FindIndex( m_narrationOutro, delegate ( AudioClip item ) { return item == line; } ), true );

			audioSource = SystemAudio.Play( line, 5, null, false, m_narrationOutroVolume );
		}

		// Give a minimum transition before a new match begins
		float dialogLength = 2f;
		if( audioSource != null )
		{
			dialogLength = Mathf.Max( audioSource.clip.length, dialogLength );
		}

		// Short pause, then fire the winner outro
		yield return Wait.ForTime( 0.3f );

		heroPlayer.EndCutscene();

		if( m_winnerStatus != null )
		{
			heroPlayer.AddStatus( m_winnerStatus, "HeroBattleEnd" );
		}

		// Fire the win sound
		yield return Wait.ForTime( dialogLength - 1.1f );

		SystemAudio.Play( m_audioBattleOverMusicInSound );

		// Wait until the dialog is over to start the slow-mo, then start the match music
		yield return Wait.ForTimeUnscaled( 0.82f );
		SystemMain.PlayMusicGame( 0f );

		if( m_winnerStatus != null )
		{
			// Removed only when it was added above, using the same tag.
			heroPlayer.RemoveStatus( "HeroBattleEnd" );
		}

		SystemTime.SlowMoBegin( "HeroBattleEnd", 0.85f );

		// Animate in all the ghosts
		foreach( var poseData in m_poseWorkingData )
		{
			// Dead heroes are tinted and flashed if their object still exists. A ghost is spawned
			// for each of them even when the object is null.
			if( !poseData.m_playerData.IsAlive )
			{
				yield return Wait.ForTime( 0.5f );
				if( poseData.m_playerData.GameObject != null )
				{
					ColorTinterBase tinter = poseData.m_playerData.GameObject.GetComponent<ColorTinterBase>();
					tinter.AddTint( Colours.GetColour( eColour.DeadPlayer ) );
					tinter.StartFlash( new ColorTinterBase.FlashTintData { m_colour = poseData.m_playerData.Setup.m_colorSpecialShadowEffect, m_duration = 0.3f, m_rate = 0.15f } );
				}
				Singleton<SystemLevel>.Get.SpawnGhost( poseData.m_playerData, poseData.m_playerData.GameObject, 0 );
			}
		}

		// End the slow-mo
		SystemTime.SlowMoEnd( "HeroBattleEnd" );
		heroPlayer.GetHealthComponent().StopInvincibility( "HeroBattleEnd" );

		// Setting m_complete here stops GetShouldStartHeroBattle from starting another battle.
		m_active = false;
		m_complete = true;
	}
}
