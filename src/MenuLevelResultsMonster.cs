/*
 * Shows a player's chosen monster as a plain sprite with a tinted copy on top. The tinted copy is
 * clipped each frame to a rectangle sized from the vitae foreground sprite, so the tint follows
 * that bar. Now and then, and on each vitae gain, CoroutineEvolvedEffect briefly swaps both
 * sprites to a random evolved form under a glitch and then restores the base form. Initialise must
 * run before Update and SelectMonster, as they use the player data and glitch it fetches.
 */
using System.Collections;
using UnityEngine;

public class MenuLevelResultsMonster : MonoBehaviour
{
	// values
	[SerializeField]
	private exSprite		m_tintedSprite;

	[SerializeField]
	private exSprite		m_vitaeForegroundSprite;

	[SerializeField]
	private MinMaxRange		m_evolvedEffectTimeIdle = new MinMaxRange( 0.5f, 2.0f );

	[SerializeField]
    private MinMaxRange		m_evolvedEffectLengthIdle = new MinMaxRange( 0.3f, 0.5f );

	[SerializeField]
	private MinMaxRange		m_evolvedEffectLengthVitae = new MinMaxRange( 0.1f, 0.2f );

	/// <summary>
	/// Index into the player's monster data list; SelectMonster overwrites it.
	/// </summary>
	private int				m_selectedMonster = 1;

	private int				m_playerId;
	private PlayerData		m_data;
	private Glitch			m_glitch;

	private exSprite		m_sprite;
	private exClipping		m_clipper;
	private float			m_evolvedEffectTimer;
	private bool			m_evolvedEffectOn;


	public void Initialise( int playerId, bool debug )
	{
		// get values
		m_playerId = playerId;
		m_data = SystemPlayers.GetPlayer( m_playerId );
		m_sprite = GetComponent<exSprite>();
		m_glitch = GetComponent<Glitch>();

		// start timer
		m_evolvedEffectTimer = m_evolvedEffectTimeIdle.GetRandom();
	}

	public void Start()
	{
        // setup mask
        m_clipper = m_tintedSprite.gameObject.AddComponent<exClipping>();
        m_clipper.isDyanmic = true;
        m_clipper.width = 44.0f;
        m_clipper.height = 26.0f;
		m_clipper.offset = new Vector2( transform.localPosition.x, -transform.localPosition.y );
        m_clipper.AddPlane(m_tintedSprite.GetComponent<exPlane>());

		// set colour ramp
		m_tintedSprite.gameObject.GetComponent<ColorTinterBase>().ReapplyTint();
	}


	// methods
	public void SelectMonster( int monsterId )
	{
		// set local
		m_selectedMonster = monsterId;

		var playerMonsterData = m_data.GameData.GetMonsterData()[ m_selectedMonster ];
		var monsterPrefabSprite = playerMonsterData.GetPrefab().GetComponent<exSprite>();
		m_sprite.SetSprite( monsterPrefabSprite.atlas, monsterPrefabSprite.index, true );
        m_tintedSprite.SetSprite(monsterPrefabSprite.atlas, monsterPrefabSprite.index, true);

		m_glitch.StartGlitch( 0.2f );
	}

	public void OnVitaeAdded()
	{
		if (!m_evolvedEffectOn)
		{
			// Skipped while an effect runs. The vitae effect is shorter, with each phase taking
			// half of its own random length.
			StartCoroutine( CoroutineEvolvedEffect( m_evolvedEffectLengthVitae.GetRandom()*0.5f, m_evolvedEffectLengthVitae.GetRandom()*0.5f ) );
		}
	}

	private void Update()
	{
		// Clip width comes from the bar's height and clip height from its width, each multiplied
		// by sprite scale and transform scale. The offset adds half the height upward to the bar's
		// position relative to this object.
		m_clipper.width = m_vitaeForegroundSprite.height * m_vitaeForegroundSprite.scale.y * m_vitaeForegroundSprite.transform.localScale.y;
		m_clipper.height = m_vitaeForegroundSprite.width * m_vitaeForegroundSprite.scale.x * m_vitaeForegroundSprite.transform.localScale.x;
		m_clipper.offset = Vector2.up*m_clipper.height*0.5f + ((Vector2)m_vitaeForegroundSprite.transform.position - (Vector2)transform.position);
		// Keeps the tinted copy on the same frame as the base sprite.
		m_tintedSprite.SetSprite( m_sprite.atlas, m_sprite.index, false );

		if (!m_evolvedEffectOn)
		{
			m_evolvedEffectTimer -= Time.deltaTime;
			if (m_evolvedEffectTimer < 0.0f)
			{
				m_evolvedEffectTimer = (float)m_evolvedEffectTimeIdle;
				// The idle effect shows the evolved form for 75 percent of one random length, then
				// the base form for 25 percent of another.
				StartCoroutine( CoroutineEvolvedEffect( m_evolvedEffectLengthIdle.GetRandom()*0.75f, m_evolvedEffectLengthIdle.GetRandom()*0.25f ) );
			}
		}
	}

	
	// coroutines
	private IEnumerator CoroutineEvolvedEffect( float showLength, float hideLength )
	{
		// The flag blocks overlapping effects from Update and OnVitaeAdded until the hide wait
		// ends; the glitch spans both waits.
		m_evolvedEffectOn = true;
		m_glitch.StartGlitch( showLength+hideLength );

		// show
		{
			var playerMonsterData = m_data.GameData.GetMonsterData()[ m_selectedMonster ];
			// Monsters without evolved prefabs keep their base sprite during the show phase.
			if (playerMonsterData.GetEvolvedPrefabs().Length > 0)
			{
				var prefab = playerMonsterData.GetEvolvedPrefabs()[Random.Range( 0, playerMonsterData.GetEvolvedPrefabs().Length )];
				var monsterPrefabSprite = prefab.GetComponent<exSprite>();
				m_sprite.SetSprite( monsterPrefabSprite.atlas, monsterPrefabSprite.index, true );
				m_tintedSprite.SetSprite(monsterPrefabSprite.atlas, monsterPrefabSprite.index, true);
			}
		}

		yield return Wait.WaitForTime( this, showLength, false );

		{
			var playerMonsterData = m_data.GameData.GetMonsterData()[ m_selectedMonster ];
			var monsterPrefabSprite = playerMonsterData.GetPrefab().GetComponent<exSprite>();
			m_sprite.SetSprite( monsterPrefabSprite.atlas, monsterPrefabSprite.index, true );
            m_tintedSprite.SetSprite(monsterPrefabSprite.atlas, monsterPrefabSprite.index, true);
		}

		yield return Wait.WaitForTime( this, hideLength, false );

		m_evolvedEffectOn = false;
	}
}
