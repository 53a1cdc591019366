/*
 * Drives one player's on-screen panel. SetPlayer picks which SystemPlayers entry to read, and
 * RefreshAllData and Update copy that entry's name, level, health, gold, favour, vitae, kill
 * streak, special charge and portrait into text meshes, bars and flash containers. A bit mask from
 * SetEnabledGuiElements decides which sections get shown and updated. Newly earned favour is
 * gathered into a running tally shown in the gold text. A coroutine then animates that tally, and
 * CleanupCoroutineFavourTally restores the normal display. The kill-streak section steps through a
 * three-state machine after the player stops being the hero.
 */
using UnityEngine;
using System.Collections;

public class GUIPlayer : MonoBehaviour
{
	/// <summary>
	/// Stores the id that every later SystemPlayers lookup uses. The number label is only set when
	/// a MenuPlayerNumber sits on the same object.
	/// </summary>
	public void SetPlayer(int playerId)
	{
		m_playerId = playerId;

		MenuPlayerNumber playerNumberText = GetComponent<MenuPlayerNumber>();
		if (playerNumberText != null)
		{
			playerNumberText.SetPlayerNumber(playerId);
		}
	}

	public int GetPlayerId()
	{
		return m_playerId;
	}

	/// <summary>
	/// True from the moment CoroutineFavourTally claims the tally until CoroutineFavourTally or
	/// OnDisable cleans it up; while it is true, Update stops gathering new favour.
	/// </summary>
	public bool GetTallyActive()
	{
		return m_favourTallyActive;
	}

	/// <summary>
	/// Applies the mask to the containers at once and keeps it for Update, ShowDefaultContents and
	/// the favour methods; bit 4 drives both the gold and the favour containers.
	/// </summary>
	public void SetEnabledGuiElements(BitMask elements)
	{
		m_enabledGuiElements = elements;
		
		m_portraitContainer.SetActive( m_enabledGuiElements.IsSet(1) );
		m_levelContainer.gameObject.SetActive( m_enabledGuiElements.IsSet(3) );
		m_goldContainer.gameObject.SetActive( m_enabledGuiElements.IsSet(4) );
		if (!m_enabledGuiElements.IsSet(4) && m_enabledGuiElements.IsSet(9))//if gui.favour = true and gui.gold = false, the two will conflict, so we disable gui.favour
			m_favourTallyContainer.gameObject.SetActive(false);
		m_favourContainer.gameObject.SetActive( m_enabledGuiElements.IsSet(4) );
		m_streakBarContainer.gameObject.SetActive( m_enabledGuiElements.IsSet(6) );
		m_vitaeContainer.gameObject.SetActive( m_enabledGuiElements.IsSet(7) );
		m_name.gameObject.SetActive( m_enabledGuiElements.IsSet(8) );
		m_barHealth.gameObject.SetActive( m_enabledGuiElements.IsSet(2) );
	}

	public void FreezeHealthBar()
	{
		m_healthBarFrozen = true;
	}

	public void UnfreezeHealthBar()
	{
		m_healthBarFrozen = false;
	}
	
	/// <summary>
	/// Reference-counted: only the first start begins the repeating flash, and only the stop that
	/// returns the count to zero ends it, so start, start, stop still leaves it flashing.
	/// </summary>
	public void FlashGoldStart()
	{
		if (m_flashGoldRefCount == 0)
		{
			m_goldContainer.StartFlashRepeating(Colours.GetColour(eColour.Gold), 1.1f, 0.2f, 0.2f);
		}
		
		m_flashGoldRefCount++;
	}
	
	public void FlashGoldStop()
	{
		m_flashGoldRefCount--;
		if (m_flashGoldRefCount == 0)
		{
			m_goldContainer.StopFlashRepeating();
		}
	}

	/// <summary>
	/// Returns early while bit 9 is clear, so start and stop calls made in that state leave the
	/// count unchanged.
	/// </summary>
	public void FlashFavourStart()
	{
		if (!m_enabledGuiElements.IsSet(9))
			return;

		if (m_flashFavourRefCount == 0)
		{
			m_favourContainer.StartFlashRepeating(Colours.GetColour(eColour.HeroBlood), 1.1f, 0.2f, 0.2f);
		}
		
		m_flashFavourRefCount++;
	}

	public void FlashFavourStop()
	{
		if (!m_enabledGuiElements.IsSet(9))
			return;

		m_flashFavourRefCount--;
		if (m_flashFavourRefCount == 0)
		{
			m_favourContainer.StopFlashRepeating();
		}
	}
	
	/// <summary>
	/// Registers the portrait plane with its clipping component; Update later removes and re-adds
	/// this same plane around SetupPortrait.
	/// </summary>
	void Start()
	{
		exClipping clippingClass = m_portrait.GetComponent<exClipping>();
		clippingClass.AddPlane(m_portrait.GetComponent<exPlane>());

		ShowDefaultContents();
		
		RefreshAllData();

		// Update's streak section is skipped in challenge mode, so these stay hidden for the
		// panel's life.
		if (SystemMenu.GetChallengeMode() && m_barStreak && m_barStreakNumber)
		{
			m_barStreak.gameObject.SetActive(false);
			m_barStreakNumber.gameObject.SetActive(false);
		}
	}
	
	void OnDisable()
	{
		// Stopping every coroutine can cut a tally or streak-end flash mid-way, so the handle is
		// cleared and their cleanups run here to restore the favour container, gold scale and
		// streak state.
		StopAllCoroutines();
		m_streakEndFlash = null;
		CleanupCoroutineFavourTally();
		if (m_streakState == eStreakState.SSStreakEnding)
		{
			CleanupCoroutineStreakEndFlash();
		}
	}
	
	/// <summary>
	/// Re-reads the player and resets every cached value Update compares against, so changes made
	/// before this call cause no flash or favour tally; it returns with nothing changed when the id
	/// has no player.
	/// </summary>
	public void RefreshAllData()
	{
		PlayerData playerData = SystemPlayers.GetPlayer(m_playerId);
		if (playerData == null)
			return;

		m_name.text  = playerData.Name;
		m_name.color = playerData.Setup.m_colourGUI;
		m_levelCached = Mathf.FloorToInt(playerData.GameData.Level);
		m_level.color = playerData.Setup.m_colourGUI;
		m_level.text = m_levelCached.ToString();
		m_barHealthFront.color = playerData.Setup.m_colourGUI;
		// Floored, then clamped at zero: 12.9 gives 12, and -3.7 floors to -4 and becomes 0.
		m_goldCached = Mathf.Max(0, Mathf.FloorToInt(playerData.GameData.Gold));
		// The base scale that the tally enlarges by 1.5 and CleanupCoroutineFavourTally restores.
		m_goldOriginalScale = m_gold.transform.localScale;
		m_gold.text = Mathf.Max(0, Mathf.FloorToInt((float)m_goldCached)).ToString();
		m_goldIcon.SetActive(true);
		
		m_vitaeCached = Mathf.FloorToInt(playerData.GameData.Vitae);
		m_vitae.text = m_vitaeCached.ToString();
		
		m_favourCached = Mathf.Max(0, Mathf.FloorToInt(playerData.GameData.FavourEarned));
	}

	/// <summary>
	/// Flashes the vitae container only when vitae has risen since the last read, the panel is
	/// active in the hierarchy, and the player is not the hero; the cache is updated in every case.
	/// </summary>
	public void UpdateWrath()
	{
		PlayerData playerData = SystemPlayers.GetPlayer(m_playerId);
		if (playerData == null)
			return;
		int vitae = Mathf.FloorToInt(playerData.GameData.Vitae);
		m_vitae.text = vitae.ToString();
		if (gameObject.activeInHierarchy && vitae > m_vitaeCached && !playerData.IsHero)
		{
			m_vitaeContainer.Flash(Color.white, 1.1f, 0.15f);
		}
		m_vitaeCached = vitae;
	}
	
	public void HideStreak()
	{
		m_streakBarContainer.gameObject.SetActive(false);
	}
	
	public void ShowStreak()
	{
		m_streakBarContainer.gameObject.SetActive(true);
	}

	/// <summary>
	/// If a tally is already running, the new coroutine waits frame by frame until the running
	/// tally finishes, then plays its own.
	/// </summary>
	public void ForceFavourTally()
	{
		StartCoroutine(CoroutineFavourTally());
	}
	
	/// <summary>
	/// Polls the player every frame rather than reacting to events, and compares against the cached
	/// values to decide when to flash; nothing below runs while HideDefaultContents is in effect.
	/// </summary>
	void Update()
	{
		PlayerData playerData = SystemPlayers.GetPlayer(m_playerId);
		if (playerData == null)
			return;
		PlayerGameData playerGame = playerData.GameData;

		if (!m_standardContentsHidden)
		{
			//move the name and special bar to their heights for hero or non-hero
			Vector3 temp = m_name.transform.localPosition;
			temp.y = playerData.IsHero ? m_nameHeightHero : m_nameHeight;
			m_name.transform.localPosition = temp;

			temp = m_barSpecial.transform.localPosition;
			temp.y = playerData.IsHero ? m_barSpecialHeightHero : m_barSpecialHeight;
			m_barSpecial.transform.localPosition = temp;

			int level = Mathf.FloorToInt(playerGame.Level);
			//level
			if (level > m_levelCached && m_enabledGuiElements.IsSet(3))
			{
				m_level.text = level.ToString();
				m_levelContainer.Flash(Color.white, 1.1f, 0.15f);
				SendMessageUpwards(MSG_UPDATEWRATH);
			}
			m_levelCached = level;
			
			//health
			if (m_barHealth && m_enabledGuiElements.IsSet(2) && !m_healthBarFrozen)
			{
				m_barHealth.gameObject.SetActive(playerData.IsHero);
				if (playerData.IsHero && playerData.GameObject != null)
				{
					Health health = playerData.GameObject.GetComponent<Health>();
					m_barHealth.SetMax(Mathf.Min(m_barHealthMax, health.GetHealthMax()));
					m_barHealth.SetValue(Mathf.Min(m_barHealthMax, health.GetHealthCurrent()));
				}
			}

			//kill streak
			if (m_barStreak && m_barStreakNumber && !SystemMenu.GetChallengeMode() && m_enabledGuiElements.IsSet(6))
			{
				// Up to the threshold (default 10), the kill count is drawn as a bar whose max
				// equals its value. Above it, the count shows as text, so 12 kills read "x12". The
				// icon flashes when the count changes, but not on the first reading, where the
				// previous count is -1.
				if (playerData.IsHero)
				{
					m_streakState = eStreakState.SSStreakActive;
					float num = SystemLevel.GetHeroPlayerData().StatsLife.GetStat(PlayerStats.eStat.KillsMonster);

					if (num <= m_heroStreakNumberThreshold)
					{
						m_barStreak.SetMax(num);
						m_barStreak.SetValue(num);
						m_barStreak.gameObject.SetActive(true);
						m_barStreakNumber.SetActive(false);
					}
					else
					{
						m_barStreak.gameObject.SetActive(false);
						m_barStreakNumber.SetActive(true);
						m_barStreakText.text = "x" + num;
						if (num != m_killStreakPrev && m_killStreakPrev != -1)
						{
							// While a flash runs, the icon holds the flash colour, so the colour
							// to restore is only captured outside a flash.
							if (!m_streakIconFlashing)
								m_streakIconColour = m_streakNumberIcon.color;
							StartCoroutine(CoroutineStreakNumberIconFlash(m_streakIconColour));
						}
					}
					m_killStreakPrev = num;
				}
				else
				{
					// After the player stops being the hero, the state moves from Active to Ending
					// within one frame. If any kills were recorded, the end flash runs and sets
					// SSNotHero when it finishes. With no kills, the state goes straight to
					// SSNotHero. That state hides both displays and resets the previous count to
					// -1.
					switch(m_streakState) {
						case eStreakState.SSStreakActive:
							m_streakState = eStreakState.SSStreakEnding;
							break;
						case eStreakState.SSStreakEnding:
							if (m_killStreakPrev > 0)
							{
								// The stored handle stops a second end flash from starting on each
								// frame while the first one waits.
								if (m_streakEndFlash == null)
									m_streakEndFlash = StartCoroutine(CoroutineStreakEndFlash());
							}
							else
							{
								m_streakState = eStreakState.SSNotHero;
							}
							break;
						case eStreakState.SSNotHero:
							m_barStreak.gameObject.SetActive(false);
							m_barStreakNumber.SetActive(false);
							m_killStreakPrev = -1;							
							break;
					}
				}
			}

			//special attack
			if (m_barSpecial != null && m_enabledGuiElements.IsSet(5))
			{
				// The bar shows the charge ratio only when the player object has a Player with a
				// special or power-up attack; in every other case it is hidden and set to zero.
				bool specialEnabled = false;
				if (playerData.GameObject != null)
				{
					Player player = playerData.GameObject.GetComponent<Player>();
					if (player != null && player.HasSpecialOrPowerupAttack())
					{
						m_barSpecial.gameObject.SetActive(true);
						m_barSpecial.SetValue(player.GetSpecialChargeRatio());
						specialEnabled = true;
					}
				}
				if (!specialEnabled)
				{
					m_barSpecial.gameObject.SetActive(false);
					m_barSpecial.SetValue(0.0f);
				}
			}

			//fodder
			if (m_barFodder != null)
			{
				// Shown only while the player is dead; its maximum is SystemBalance.EctoplasmMax
				// run through the player's EctoplasmMax modifier.
				if (!playerData.IsAlive)
				{
					m_barFodder.SetMax(playerGame.Modify(PlayerModifier.eType.EctoplasmMax, SystemBalance.EctoplasmMax));
					m_barFodder.gameObject.SetActive(true);
					m_barFodder.SetValue(playerGame.Ectoplasm);
				}
				else
				{
					m_barFodder.gameObject.SetActive(false);
				}
			}

			//player gold / favour
			if (m_gold != null && m_enabledGuiElements.IsSet(4))
			{
				int gold = Mathf.Max(0, Mathf.FloorToInt(playerGame.Gold));
				int favour = Mathf.Max(0, Mathf.FloorToInt(playerGame.FavourEarned));
				//favour bonus
				if (!m_favourTallyActive)
				{
					if (favour > m_favourCached)
					{
						m_favourTallyTimer = m_favourTallyTime;
						m_favourTally += favour-m_favourCached;
						StartCoroutine(CoroutineFavourFlash());
					}

					if (m_favourTallyTimer > 0.0f)
					{
						m_gold.text = "+" + m_favourTally.ToString();
						m_goldIcon.SetActive(false);
						if (m_damageIcon != null)
						{
							m_damageIcon.SetActive(true);
						}

						if (SystemLevel.GetDoorsLocked())
						{
							m_favourTallyTimer = 1.0f;
						}
						else
						{
							m_favourTallyTimer -= Time.deltaTime;
						}
						if (m_favourTallyTimer <= 0.0f)
						{
							// The coroutine claims the tally flag before its first yield, so from
							// the next frame this block is skipped until cleanup.
							StartCoroutine(CoroutineFavourTally());
						}
					}
					else
					{
						m_gold.text = gold.ToString();
						m_goldIcon.SetActive(true);
						if (m_damageIcon != null)
						{
							m_damageIcon.SetActive(false);
						}

						// Gold flashes only on a rise, and only while no favour tally is being
						// shown.
						if (gold > m_goldCached)
						{
							m_goldContainer.Flash(Color.white, 1.1f, 0.15f);
						}
					}
				}
				// The caches update even while a tally runs, so favour earned during the animation
				// is not added to the next tally.
				m_goldCached = gold;
				m_favourCached = favour;
			}
			
			//vitae
			if (m_vitae != null && m_vitaeContainer != null && m_enabledGuiElements.IsSet(7))
			{
				m_vitaeContainer.gameObject.SetActive(!playerData.IsHero);
			}

			//portrait
			if (m_playerObject != playerData.GameObject 
			    || (m_playerWeapon != playerData.GameData.GetWeaponData() && m_enabledGuiElements.IsSet(1)))
			{
				m_playerObject = playerData.GameObject;
				m_playerWeapon = playerData.GameData.GetWeaponData();
				if (playerData.GameObject != null && playerData.GameObject.GetComponent<Player>().GetPortraitEnabled())
				{
					exClipping clippingClass = m_portrait.GetComponent<exClipping>();
					clippingClass.RemovePlane(m_portrait.GetComponent<exPlane>());
					playerData.GameObject.GetComponent<Player>().SetupPortrait(m_portrait, false);
					clippingClass.AddPlane(m_portrait.GetComponent<exPlane>());
					Utils.SetPalettedClipShader(playerData.GameObject.GetComponent<Renderer>(), m_portrait.GetComponent<Renderer>());
				}						
			}
		}
	}
	
	/// <summary>
	/// Sets the flag that makes Update skip every section, and ends each container's flash before
	/// hiding it.
	/// </summary>
	void HideDefaultContents()
	{
		m_standardContentsHidden = true;

		m_favourContainer.EndFlash();
		m_favourContainer.gameObject.SetActive(false);
		m_goldContainer.EndFlash();
		m_goldContainer.gameObject.SetActive(false);
		m_vitaeContainer.EndFlash();
		m_vitaeContainer.gameObject.SetActive(false);
		m_barHealth.gameObject.SetActive(false);
		m_levelContainer.EndFlash();
		m_levelContainer.gameObject.SetActive(false);
		m_name.gameObject.SetActive(false);
		m_portraitContainer.SetActive(false);
		m_barSpecial.gameObject.SetActive(false);
		m_streakBarContainer.EndFlash();
		m_streakBarContainer.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Activates the layout for a hero or a non-hero, then reapplies the stored mask so that
	/// masked-out elements are hidden again. It also clears the tally countdown and reloads the
	/// caches.
	/// </summary>
	void ShowDefaultContents()
	{
		bool isHero = false;
		PlayerData playerData = SystemPlayers.GetPlayer(m_playerId);
		if (playerData != null)
			isHero = playerData.IsHero;

		m_standardContentsHidden = false;

		m_favourContainer.gameObject.SetActive(!isHero);
		m_goldContainer.gameObject.SetActive(true);
		m_goldContainer.EndFlash();
		if (m_damageIcon != null)
		{
			m_damageIcon.SetActive(false);
		}
		m_vitaeContainer.gameObject.SetActive(!isHero);
		m_barHealth.gameObject.SetActive(isHero);
		m_levelContainer.gameObject.SetActive(true);
		m_name.gameObject.SetActive(true);
		m_portraitContainer.SetActive(true);
		m_barSpecial.gameObject.SetActive(true);
		m_streakBarContainer.gameObject.SetActive(true);
		m_favourTallyContainer.gameObject.SetActive(false);
		m_favourTallyTimer = 0.0f;
		SetEnabledGuiElements(m_enabledGuiElements);
		
		RefreshAllData();
	}

	
	/// <summary>
	/// A white flash for 0.15 s, followed by a flash in m_favourTallyColour that keeps running
	/// until the tally ends it.
	/// </summary>
	private IEnumerator CoroutineFavourFlash()
	{
		m_favourContainer.EndFlash();
		m_favourContainer.StartFlash(Color.white, 1.1f);
		yield return Wait.WaitForTime(this, 0.15f);
		m_favourContainer.EndFlash();
		m_favourContainer.StartFlash(m_favourTallyColour, 1.0f);
	}

	/// <summary>
	/// Swaps the icon to the bar's flash colour for the bar's flash time, then restores the colour
	/// passed in; the flag tells Update not to capture the flash colour as the original.
	/// </summary>
	IEnumerator CoroutineStreakNumberIconFlash(Color oldColour)
	{
		m_streakIconFlashing = true;
		m_streakNumberIcon.color = m_barStreak.GetFlashColor();
		yield return Wait.WaitForTime(this, m_barStreak.GetFlashTime());
		m_streakNumberIcon.color = oldColour;
		m_streakIconFlashing = false;
	}

	/// <summary>
	/// Flashes white repeatedly for m_streakEndDisplayTime seconds (default 3), then the cleanup
	/// moves the streak state to SSNotHero.
	/// </summary>
	IEnumerator CoroutineStreakEndFlash()
	{
		m_streakBarContainer.StartFlashRepeating(Color.white, 1.0f, 0.1f, 0.1f);
		yield return Wait.WaitForTime(this, m_streakEndDisplayTime);
		CleanupCoroutineStreakEndFlash();
	}
	
	void CleanupCoroutineStreakEndFlash()
	{
		m_streakBarContainer.StopFlashRepeating();
		m_streakState = eStreakState.SSNotHero;
		m_streakEndFlash = null;
	}

	
	/// <summary>
	/// Waits a frame at a time until any earlier tally finishes, then claims the flag. It swaps the
	/// favour container for the tally text and moves that text along the curve. Next it flashes ten
	/// times at 0.1 s on and 0.1 s off (2 s). Finally it restores the containers, enlarges the gold
	/// text by 1.5, flashes favour five times and cleans up.
	/// </summary>
	private IEnumerator CoroutineFavourTally()
	{
		bool favourTallyActivePrev = GetTallyActive();
		while (favourTallyActivePrev)
		{
			yield return new WaitForEndOfFrame();
			favourTallyActivePrev = GetTallyActive();
		}
		m_favourTallyActive = true;
		
		if (!m_enabledGuiElements.IsSet(9)) //cancel if there's no count for favour
		{
			// The cleanup acts only when the flag is set, and the flag was just set, so the cancel
			// path still resets the tally.
			CleanupCoroutineFavourTally();
			yield break;
		}

		m_favourContainer.EndFlash();
		m_favourContainer.gameObject.SetActive(false);
		m_favourTallyText.text = m_favourTally.ToString();
		m_favourTallyContainer.gameObject.SetActive(true);
		
		yield return Wait.WaitForEndOfFrame(this);
		
		//center move bonus
		Vector3 tallyPos = m_favourTallyContainer.transform.localPosition;
		m_favourTallyContainer.StartFlash(Color.white, 1.0f);
		yield return Wait.WaitForTime(this, 0.1f);
		m_favourTallyContainer.EndFlash();
		float timer = 0.0f;
		// The last key's time sets how long the move lasts: keys ending at 0.5 give about 0.5 s of
		// frames, each setting y to the curve's value.
		while (timer < m_favourTallyMoveCurve.keys[m_favourTallyMoveCurve.length-1].time)
		{
			timer += Time.deltaTime;
			m_favourTallyContainer.transform.localPosition = new Vector3(tallyPos.x, m_favourTallyMoveCurve.Evaluate(timer), tallyPos.z);
			yield return Wait.WaitForEndOfFrame(this);
		}
		yield return Wait.WaitForTime(this, 0.2f);
		
		for (int i = 0; i < 10; i++)
		{
			m_favourTallyContainer.StartFlash(Color.white, 1.0f);
			yield return Wait.WaitForTime(this, 0.1f);
			m_favourTallyContainer.EndFlash();
			yield return Wait.WaitForTime(this, 0.1f);
		}
		CleanupCoroutineFavourTally();	
		
		m_favourTallyActive = true;
		m_gold.transform.localScale = m_goldOriginalScale * 1.5f;
		if (m_damageIcon != null)
		{
			m_damageIcon.SetActive(false);
		}
		for (int i = 0; i < 5; i++)
		{
			m_favourContainer.StartFlash(Color.white, 1.0f);
			yield return Wait.WaitForTime(this, 0.1f);
			m_favourContainer.EndFlash();
			yield return Wait.WaitForTime(this, 0.1f);
		}
		CleanupCoroutineFavourTally();	
		yield break;
	}
	
	/// <summary>
	/// Does nothing unless a tally is marked active. Otherwise it puts the tally container back at
	/// the favour container's x and y, keeping the tally container's own z, and zeroes the tally
	/// and its countdown.
	/// </summary>
	void CleanupCoroutineFavourTally()
	{
		if (m_favourTallyActive)
		{
			m_favourContainer.gameObject.SetActive(true);
			m_favourTallyContainer.gameObject.SetActive(false);
			m_favourTallyContainer.transform.localPosition = m_favourContainer.transform.localPosition.WithZ(m_favourTallyContainer.transform.localPosition.z);
			m_favourContainer.EndFlash();
			m_gold.transform.localScale = m_goldOriginalScale;
			m_favourTallyActive = false;
			m_favourTally = 0;
			m_favourTallyTimer = 0.0f;
		}
	}

	public Vector2 GetGoldTextPos()
	{
		// The conversion to Vector2 drops the world z.
		return m_gold.transform.position;
	}

	// Prefab references
	[SerializeField] GUIBar m_barHealth;
	[SerializeField] exSprite m_barHealthFront;
	[SerializeField] GUIBar m_barSpecial;
	[SerializeField] GUIBar m_barFodder;
	[SerializeField] TextMesh m_name;
	[SerializeField] TextMesh m_level;
	[SerializeField] MenuFlashEffect m_levelContainer;
	[SerializeField] MenuFlashEffect m_favourContainer;
	[SerializeField] MenuFlashEffect m_favourTallyContainer;
	[SerializeField] TextMesh m_favourTallyText;
	[SerializeField] TextMesh m_gold;
	[SerializeField] GameObject m_goldIcon;
	[SerializeField] GameObject m_damageIcon;
	[SerializeField] MenuFlashEffect m_goldContainer;
	[SerializeField] TextMesh m_vitae;
	[SerializeField] MenuFlashEffect m_vitaeContainer;
	[SerializeField] GameObject m_portraitContainer;
	[SerializeField] exSprite m_portrait;
	[SerializeField] float m_nameHeight;
	[SerializeField] float m_nameHeightHero;
	[SerializeField] float m_barSpecialHeight;
	[SerializeField] float m_barSpecialHeightHero;
	[SerializeField] GUIBar m_barStreak;
	[SerializeField] GameObject m_barStreakNumber;
	[SerializeField] TextMesh m_barStreakText;
	[SerializeField] MenuFlashEffect m_streakBarContainer;
	[SerializeField] exSprite m_streakNumberIcon;
	
	/// <summary>
	/// Sent upwards on a level rise.
	/// </summary>
	static readonly string MSG_UPDATEWRATH = "MsgUpdateWrath";
	
	// Other/Demand References
	int m_playerId;
	GameObject m_playerObject;
	WeaponData m_playerWeapon;
	int m_goldCached;
	int m_favourCached;
	/// <summary>
	/// Starts at 1, so a first level reading of 1 causes no flash.
	/// </summary>
	int m_levelCached = 1;
	int m_vitaeCached;
	bool m_favourTallyActive;
	float m_favourTallyTimer;
	int m_favourTally;
	bool m_standardContentsHidden;
	Vector3 m_goldOriginalScale = Vector3.one;
	/// <summary>
	/// Caps both the maximum and the current value of the health bar.
	/// </summary>
	[SerializeField] float m_barHealthMax = 9.25f;
	[SerializeField] Color m_favourTallyColour = Color.red;
	/// <summary>
	/// Seconds of no further favour gain before the tally animation starts.
	/// </summary>
	[SerializeField] float m_favourTallyTime = 5f;
	[SerializeField] AnimationCurve m_favourTallyMoveCurve = new AnimationCurve();
	enum eStreakState
	{
		SSNotHero = 0,
		SSStreakActive,
		SSStreakEnding,	
	}
	eStreakState m_streakState = eStreakState.SSNotHero;
	[SerializeField] int m_heroStreakNumberThreshold = 10;
	[SerializeField] float m_streakEndDisplayTime = 3f;
	/// <summary>
	/// -1 means there is no previous reading, which blocks the icon flash on the first hero frame.
	/// </summary>
	float m_killStreakPrev = -1;
	/// <summary>
	/// Non-null only while the streak end flash is running.
	/// </summary>
	Coroutine m_streakEndFlash;
	bool m_streakIconFlashing;
	Color m_streakIconColour;

	int m_flashGoldRefCount;
	int m_flashFavourRefCount;

	BitMask m_enabledGuiElements = new BitMask(-1);
	bool m_healthBarFrozen;
}
