/*
 * Runs a library menu with a category list and separate entry lists for monsters, achievements and
 * the other categories, plus summary, stamp, portrait and description panels. A MenuStateMachine
 * on the same object calls OnEnterState when a state starts and UpdateState while it runs.
 * Entering a state chooses which menu is active, and updating polls the current selection to
 * redraw the category summary or the entry details. Category rows send Msg* messages that reach
 * SetCategory, which rebuilds the entry list and moves the machine to Item, Monster or
 * Achievements. m_selectedCategory and m_selectedItem hold the last drawn selection, so panels are
 * rebuilt only when it changes or a redraw is forced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuLibrary : MonoBehaviour
{
	// Serialsed variables are setup in the prefab and should not be changed at runtime.

	[SerializeField] private exSpriteAnimClip[]	m_categoryStampAnimations	= null;

	/// <summary>
	/// Formatted with {0} entries discovered, {1} entries in the category and {2} the result of
	/// SystemLibrary.GetCompletionCountChallenges().
	/// </summary>
	[Multiline][SerializeField]
	private string		m_stringMonstersCategorySummary			= null;

	/// <summary>
	/// Used for Monsters instead of the string above when the debug hide-passed flag is set; {2} is
	/// then the sum of every monster's high score.
	/// </summary>
	[Multiline][SerializeField] 
	private string		m_stringMonstersCategorySummaryNoPass	= null;

	/// <summary>
	/// This and the next three category summaries are formatted with {0} discovered and {1} total
	/// only.
	/// </summary>
	[Multiline][SerializeField]
	private string		m_stringWeaponsCategorySummary			= null;

	[Multiline][SerializeField]
	private string		m_stringItemsCategorySummary			= null;

	[Multiline][SerializeField]
	private string		m_stringObjectsCategorySummary			= null;

	[Multiline][SerializeField]
	private string		m_stringAchievementsCategorySummary		= null;

	/// <summary>
	/// Formatted with {0} the monster's last score and {1} its high score; the not-attempted string
	/// below replaces it when the high score is 0.
	/// </summary>
	[Multiline][SerializeField] 
	private string		m_stringHeroChallenge					= null;

	[Multiline][SerializeField] 
	private string		m_stringHeroChallengeNotAttempted		= null;

	[SerializeField]
	private MenuTextMenu			m_menuCategories			= null;

	[SerializeField]
	private MenuTextMenu			m_menuItems					= null;

	/// <summary>
	/// Monster rows are built by SetCategoryMonsters as MenuItemLibraryMonster items, and
	/// StartChallenge reads its selection to pick the monster.
	/// </summary>
	[SerializeField]
	private MenuTextMenu			m_menuItemsMonster			= null;

	[SerializeField]
	private MenuTextMenu			m_menuItemsAchievements		= null;

	[SerializeField]
	private exSpriteAnimation		m_portrait					= null;

	[SerializeField]
	private GUIText					m_textDescription			= null;

	[SerializeField]
	private GUIText					m_textDescriptionMonster	= null;

	/// <summary>
	/// Shown in place of m_textDescriptionMonster when the monster's high score has reached its
	/// target score.
	/// </summary>
	[SerializeField]
	private GUIText					m_textDescriptionMonsterPassed = null;

	[SerializeField]
	private GUIText					m_textTitleAchievement		= null;

	[SerializeField]
	private GUIText					m_textDescriptionAchievement= null;

	[SerializeField]
	private TextMesh				m_textButtonA				= null;

	[SerializeField]
	private TextMesh				m_textButtonB				= null;

	[SerializeField]
	private GUIText					m_textCategorySummary		= null;

	[SerializeField]
	private exSpriteAnimation		m_spriteStamp				= null;

	/// <summary>
	/// Row prefab for entries not yet found; found entries pass null so the menu uses its default
	/// row prefab.
	/// </summary>
	[SerializeField]
	private MenuTextMenuItem		m_prefabItemUndiscovered	= null;

	[SerializeField]
	private Color					m_stampFlashColour			= Color.white;

	[SerializeField]
	private GUIBar					m_progressBar				= null;

	[SerializeField]
	private GUIText					m_textProgress				= null;

	/// <summary>
	/// Added to the category list's local Y in Awake only when achievements are hidden, so -3
	/// lowers the list by three units.
	/// </summary>
	[SerializeField] 
	private float	m_noAchievementsCategoryListOffset			= -3.0f;

	// -----

	private MenuStateMachine	m_states			= null;
	/// <summary>
	/// Category whose entry list was built by SetCategory and which UpdateItem and StartChallenge
	/// read, as distinct from m_selectedCategory, the row highlighted in the category menu.
	/// </summary>
	private eCategory			m_category;

	private exSprite					m_portraitSprite  = null;
	/// <summary>
	/// Used to stop the portrait's running animation before a new clip is played on it.
	/// </summary>
	private MenuDisabledAnimTags		m_portraitAnimatingPlayer = null;

	private eCategory m_selectedCategory;
	/// <summary>
	/// -1 means no entry is drawn, which makes the next UpdateItem poll rebuild the panels even for
	/// the same row.
	/// </summary>
	private int m_selectedItem = -1;

	/// <summary>
	/// Sum of every monster's high score, refilled by UpdateChallengeTotalScore before it is shown.
	/// </summary>
	private int m_challengeTotalScore = 0;

	// -----

	private enum eCategory
	{
		/// <summary>
		/// Values double as indices into the category menu rows, the summary string array and the
		/// stamp clip array; Count is the bound, not a category.
		/// </summary>
		Monsters,
		Weapons,
		Items,
		Objects,
		Achievements,
		Count
	};

	// -----

	private void Awake()
	{
		// Both callbacks are registered here, so the state machine must exist on this object
		// before any state runs.
		m_states = GetComponent<MenuStateMachine>();
		m_states.SetDelegateOnEnterState( OnEnterState );
		m_states.SetDelegateUpdateState( UpdateState );

		m_portraitSprite = m_portrait.GetComponent<exSprite>();
		m_portraitAnimatingPlayer = m_portrait.GetComponent<MenuDisabledAnimTags>();

		// Button A stays hidden until a monster entry is drawn, where it becomes the Challenge
		// prompt; button B always reads Back.
		m_textButtonA.gameObject.SetActive( false );
		m_textButtonB.text = "Back";

		// Add all category stamps.
		for( int i = 0; i < m_categoryStampAnimations.Length; ++i )
		{
			// Each clip is registered once so later Play calls can look it up by clip name.
			m_spriteStamp.AddAnimation( m_categoryStampAnimations[ i ] );
		}

		// Deferred until the category menu has built its rows, since OnCategoriesMenuInitialised
		// selects rows by index.
		m_menuCategories.RegisterInitCallback( OnCategoriesMenuInitialised );

		// Hide achievements catgory list item if we are not showing achievements.
		if( !GetShowAchievements() )
		{
			// Disabling and hiding the row keeps it from being chosen; UpdateCategory also treats
			// the Achievements index as out of range in this case.
			m_menuCategories.m_itemsData[ (int)eCategory.Achievements ].m_enabled	= false;
			m_menuCategories.m_itemsData[ (int)eCategory.Achievements ].m_visible	= false;

			// Have to move list down a little as some measurements done with achievements in the list and its looks silly with them removed. 
			m_menuCategories.transform.localPosition = m_menuCategories.transform.localPosition.WithY(
				m_menuCategories.transform.localPosition.y + m_noAchievementsCategoryListOffset );
		}

		// Detail panels start hidden and only appear once a found entry is drawn.
		HideEntryDescriptions();
	}

	private void OnCategoriesMenuInitialised()
	{
		// Only acts when the main menu asked to skip straight into the library; otherwise the menu
		// opens on the category list.
		if( SystemMenu.GetShouldMainMenuSkipToLibrary() )
		{
			// This is the entry point for jumping straight into the challenge menu from the main menu.
			SystemMenu.OnEnterLibrary();

			if( SystemMenu.GetChallengeModeMonster() != null )
			{
				// Show monsters selection.
				m_menuCategories.SetSelectedItem( (int)eCategory.Monsters );
				// Builds the monster list and enters the Monster state before the matching row is
				// selected below.
				SetCategory( eCategory.Monsters );

				// Looks up the monster whose prefab is the challenge monster's game object; rows
				// are added in GetMonsters order, so this index is also the row index. FindIndex
				// gives -1 when nothing matches, leaving the first found monster selected.
				int matchingItemIndex = SystemLibrary.GetMonsters().FindIndex( item => item.m_prefab == SystemMenu.GetChallengeModeMonster().gameObject );
				if( matchingItemIndex >= 0 )
				{
					m_menuItemsMonster.SetSelectedItem( matchingItemIndex ); 
				}
			}
		}
	}

	/// <summary>
	/// Runs every time the object is enabled, so reopening the menu always highlights Monsters, row
	/// 0.
	/// </summary>
	private void OnEnable()
	{
        // Ensure first item is always selected by default.
		m_menuCategories.SetSelectedItem( 0 );
	}

	// -----

	private void OnEnterState( int oldStateId, string oldStateName )
	{
		// Switches on the state just entered, not on oldStateName.
		switch( m_states.GetStateName() )
		{
		case "Category":
			{
				m_menuCategories.SetActive( true );
				m_menuItems.SetActive( false );
				m_menuItemsMonster.SetActive( false );
				m_menuItemsAchievements.SetActive( false );
				m_textButtonA.gameObject.SetActive( false );

				// New-entry markers are only refreshed when a primary user exists.
				UserData primaryUser = Singleton<SystemUsers>.Get.GetPrimaryUser();
				if( primaryUser )
				{
					// Get all categories and notify if any new.
					MenuItemLibrary[] categories = m_menuCategories.GetComponentsInChildren<MenuItemLibrary>();

					// Row i is taken as category i, so the rows must appear in enum order; the
					// final row, the back button, is skipped.
					for( int i = 0; i < categories.Length - 1; ++i ) // We don't care for the back button.
					{
						MenuItemLibrary category = categories[ i ];

						if( category != null )
						{
							List<SystemLibrary.LibraryEntry> categoryEntries = GetCategoryEntries( (eCategory)i );

							// A category shows the new marker when any of its entries reports
							// IsNew.
							bool hasNew = categoryEntries.Exists( entry => entry.IsNew() );
							category.SetNew( hasNew );
						}
					}
				}

				// Forced so the summary and stamp redraw even if the highlighted category has not
				// changed.
				UpdateCategory( true, true );
			}
			break;

		case "Item":
			{
				m_menuCategories.SetActive( false );
				m_menuItems.SetActive( true );
				m_menuItemsMonster.SetActive( false );
				m_menuItemsAchievements.SetActive( false );
				// Reset so the first UpdateItem poll draws the selected entry even when its index
				// matches the last one shown.
				m_selectedItem = -1;
				// Redraws the category summary without the stamp; the portrait stays hidden until
				// an entry is drawn.
				UpdateCategory( true, false );
				m_portrait.gameObject.SetActive( false );
			}
			break;

		case "Monster":
			{
				m_menuCategories.SetActive( false );
				m_menuItems.SetActive( false );
				m_menuItemsMonster.SetActive( true );
				m_menuItemsAchievements.SetActive( false );
				m_selectedItem = -1;
				UpdateCategory( true, false );
				m_portrait.gameObject.SetActive( false );
			}
			break;

		case "Achievements":
			{
				m_menuCategories.SetActive( false );
				m_menuItems.SetActive( false );
				m_menuItemsMonster.SetActive( false );
				m_menuItemsAchievements.SetActive( true );
				m_selectedItem = -1;
				UpdateCategory( true, false );
				m_portrait.gameObject.SetActive( false );
			}
			break;

		case "Back":
			{
				// Persist changes on leaving menu.
				Singleton<SystemSave>.Get.SaveAllUsers();
			}
			break;
		}
	}

	private void UpdateState( int stateId, string stateName )
	{
		switch( stateName )
		{
		case "Start":
			{
				// Start only forwards to Category, whose OnEnterState sets up the list.
				m_states.SetState( "Category" );
			}
			break;

		case "Category":
			{
				// Not forced, so the summary only redraws when the highlighted row changes.
				UpdateCategory( false, true );
			}
			break;

		case "Item":
		case "Monster":
		case "Achievements":
			{
				// All three entry states share UpdateItem, which picks the menu to read from
				// m_category.
				UpdateItem();
			}
			break;
		}
	}

	private void UpdateChallengeTotalScore()
	{
		// Rebuilt from zero on each call; for high scores 120, 0 and 45 the total is 165.
		m_challengeTotalScore = 0;
		int numMonsters = SystemLibrary.GetMonsters().Count;
		for( int i = 0; i < numMonsters; ++i )
		{
			m_challengeTotalScore += SystemLibrary.GetMonsters()[i].GetHighScore(); 
		}
	}

	private void UpdateCategory( bool force, bool showStamp )
	{
		// A negative id (no row selected) is clamped to 0, which is Monsters.
		eCategory selected = (eCategory)Mathf.Max( 0, m_menuCategories.GetSelectedId() );
		if( m_selectedCategory != selected || force )
		{
			// Ordered as the enum so the selected category's index picks its own summary string.
			string[] categorySummary = 
			{
				m_stringMonstersCategorySummary,
				m_stringWeaponsCategorySummary,
				m_stringItemsCategorySummary,
				m_stringObjectsCategorySummary,
				m_stringAchievementsCategorySummary					
			};

			m_selectedCategory = selected;
			// With achievements shown the bound is Count, allowing indices 0 to 4; otherwise it is
			// Achievements, allowing 0 to 3. Any other row, such as the back button at index 5,
			// hides the summary and stamp.
			if( m_selectedCategory < ( GetShowAchievements() ? eCategory.Count : eCategory.Achievements ) )
			{
				// Counts entries whose IsFound is true; for 7 of 20 found the summary gets {0}=7
				// and {1}=20.
				int discovered = 0;
				List<SystemLibrary.LibraryEntry> category = GetCategoryEntries( m_selectedCategory );
				for( int i = 0, iCnt = category.Count; i < iCnt; ++i )
				{
					if( category[ i ].IsFound() )
					{
						++discovered;
					}
				}
				m_textCategorySummary.gameObject.SetActive( true );

				// Only the Monsters summary takes a third format argument, chosen by the debug
				// hide-passed flag.
				if( m_selectedCategory == eCategory.Monsters )
				{
					if( Singleton<SystemDebug>.Get.m_challengeModeHidePassedFeature )
					{
						UpdateChallengeTotalScore();
						m_textCategorySummary.SetText( string.Format( m_stringMonstersCategorySummaryNoPass, discovered, category.Count, m_challengeTotalScore ) );
					}
					else
					{
						m_textCategorySummary.SetText( string.Format( categorySummary[ (int)m_selectedCategory ], discovered, category.Count, SystemLibrary.GetCompletionCountChallenges() ) );
					}
				}
				else
				{
					m_textCategorySummary.SetText( string.Format( categorySummary[ (int)m_selectedCategory ], discovered, category.Count ) );
				}

				// Entry states pass false, so the stamp is hidden while an entry list is open.
				m_spriteStamp.gameObject.SetActive( showStamp );
				if( showStamp )
				{
					m_spriteStamp.Play( m_categoryStampAnimations[ (int)m_selectedCategory ].name );
					// The stamp flashes in m_stampFlashColour each time it is replayed.
					m_spriteStamp.GetComponent<MenuFlashEffect>().Flash( m_stampFlashColour );
				}
			}
			else
			{
				m_textCategorySummary.gameObject.SetActive( false );
				m_spriteStamp.gameObject.SetActive( false );
			}
		}
	}

	private void UpdateItem()
	{
		// Uses m_category, the category whose list was built, not the highlighted category row.
		List<SystemLibrary.LibraryEntry> category = GetCategoryEntries( m_category );

		// Reads the generic list by default and switches to the monster or achievement menu when
		// that category owns the list.
		int selected = m_menuItems.GetSelectedId();
		if( m_category == eCategory.Monsters )
		{
			selected = m_menuItemsMonster.GetSelectedId();
		}
		if( m_category == eCategory.Achievements && GetShowAchievements() )
		{
			selected = m_menuItemsAchievements.GetSelectedId();
		}
		// A negative id is logged and treated as row 0.
		if( selected < 0 )
		{
			Debug.LogError( "Update Item invalid id" );
			selected = 0;
		}

		// Rows are added in list order, so the row index is the entry index.
		SystemLibrary.LibraryEntry entry = category[ selected ];
		bool showDescriptionBackground = false;

		if( entry != null )
		{
			bool discovered = entry.IsFound();

			// A found entry is required except for achievements; otherwise the summary returns and
			// the detail panels are hidden.
			if( !discovered && m_category != eCategory.Achievements )
			{
				UpdateCategory( true, false );
				HideEntryDescriptions();

				// Re-init this so that when player selects last selected again, it forces an update.
				m_selectedItem = -1;
				m_textButtonA.gameObject.SetActive( false );
				return;
			}

			// Details are rebuilt only when the selection differs from what is drawn.
			if( m_selectedItem != selected )
			{
				m_selectedItem = selected;

				// The Challenge button appears only for monsters.
				m_textButtonA.gameObject.SetActive( m_category == eCategory.Monsters );

				string name				= null;
				string description		= null;
				exSpriteAnimClip portrait	= null;

				switch( m_category )
				{
				case eCategory.Monsters:
					{
						// Monster portraits use the Player component's run animation.
						portrait = entry.m_prefab.GetComponent<Player>().GetRunAnim();

						exSprite realSprite = entry.m_prefab.GetComponent<exSprite>();
						// Copies the prefab sprite's offset and anchor so the portrait is placed
						// as the prefab places it; without a sprite it uses zero offset and
						// MidCenter.
						m_portraitSprite.offset = realSprite != null ? realSprite.offset : Vector2.zero;
						m_portraitSprite.anchor = realSprite != null ? realSprite.anchor : exPlane.Anchor.MidCenter;

						Renderer realRenderer = m_portraitSprite.GetComponent<Renderer>();
						Renderer fakeRenderer = realSprite != null ? realSprite.GetComponent<Renderer>() : null;

						if( fakeRenderer != null )
						{
							// The material is set now and again at end of frame by the coroutine.
							realRenderer.material = fakeRenderer.sharedMaterial;

							StartCoroutine( CoroutineOnSelectMonster( realRenderer, fakeRenderer ) );
						}

						showDescriptionBackground = false;
						m_textButtonA.text = "Challenge";

						m_progressBar.gameObject.SetActive( false );
					}
					break;

				case eCategory.Weapons:
					{
						Weapon weapon = entry.m_prefab.GetComponent<Weapon>();
						if( weapon != null )
						{
							// A weapon's title is the entry type, falling back to the weapon's own
							// name.
							name = entry.m_type;
							if( String.IsNullOrEmpty( name ) )
							{
								name = entry.m_prefab.GetComponent<Weapon>().m_weaponName;
							}

							System.Text.StringBuilder sb = new System.Text.StringBuilder();

							// The combo whose name equals the entry type supplies the description;
							// failing that the weapon description is used, each ending with a full
							// stop.
							Combo combo = weapon.m_combos.Find( cmbo => cmbo.m_name == entry.m_type );
							if( combo != null && !string.IsNullOrEmpty( combo.m_description ) )
							{
								sb.Append( combo.m_description );
								sb.Append( '.' );
							}
							else if( !String.IsNullOrEmpty( weapon.m_weaponDescription ) )
							{
								sb.Append( weapon.m_weaponDescription );
								sb.Append( '.' );
							}

							description = sb.ToString();

							portrait = weapon.m_animationPurchasableBubble;
							showDescriptionBackground = true;
						}

						m_progressBar.gameObject.SetActive( false );
					}
					break;

				case eCategory.Items:
					{
						Powerup powerup = entry.m_prefab.GetComponent<Powerup>();
						if( powerup != null )
						{
							name		= powerup.GetDisplayName();
							description	= powerup.GetDescription();
							portrait	= powerup.GetPurchasableAnim();
						}
						m_progressBar.gameObject.SetActive( false );

						showDescriptionBackground = true;
					}
					break;

				case eCategory.Objects:
					{
						AnimStateMachine animSM = entry.m_prefab.GetComponent<AnimStateMachine>();
						if( animSM != null )
						{
							// Uses the Active state's clip, then state 0's clip, then the default
							// animation of a plain exSpriteAnimation.
							int stateId = animSM.GetStateId( "Active" );
							portrait = animSM.GetStateAnimation( stateId );
							if( portrait == null ) // Not all props have an active state, so grab default state.
							{
								portrait = animSM.GetStateAnimation( 0 );
							}
						}
						if( portrait == null ) // Ok, NEXT TARGET, is there a more primative type of AnimUpdated
						{
							exSpriteAnimation animated = entry.m_prefab.GetComponent<exSpriteAnimation>();
							if( animated != null )
							{
								portrait = animated.defaultAnimation;
							}
						}

						exSprite realSprite = entry.m_prefab.GetComponent<exSprite>();
						m_portraitSprite.offset = realSprite != null ? realSprite.offset : Vector2.zero;
						m_portraitSprite.anchor = realSprite != null ? realSprite.anchor : exPlane.Anchor.MidCenter;

						showDescriptionBackground = false;
						m_progressBar.gameObject.SetActive( false );
					}
					break;

				case eCategory.Achievements:
					{
						AchievementData achievement = entry.m_prefab.GetComponent<AchievementData>();

						// For progress 0.456 with no maximum the text is 45%; with a maximum of 20
						// it is RoundToInt(9.12), giving 9/20.
						m_progressBar.gameObject.SetActive( achievement.m_displayProgress );
						if( achievement.m_displayProgress )
						{
							float progress = SystemAchievements.GetProgress( achievement.m_name );
							m_progressBar.SetValue( progress );
							m_textProgress.SetText( achievement.m_displayProgressMax <= 0 ? Mathf.FloorToInt( progress * 100 ) + "%" : 
								(Mathf.RoundToInt( progress * achievement.m_displayProgressMax ) + "/" + achievement.m_displayProgressMax ) );
						}

						m_textDescription.gameObject.SetActive( false );
						m_textDescriptionMonster.gameObject.SetActive( false );
						m_textDescriptionMonsterPassed.gameObject.SetActive( false );
						m_textTitleAchievement.gameObject.SetActive( true );
						m_textDescriptionAchievement.gameObject.SetActive( true );
						m_portrait.gameObject.SetActive( false );
					}
					break;
				}

				// Name, description and portrait set on the entry override those taken from its
				// prefab.
				if( !string.IsNullOrEmpty( entry.m_name ) )
				{
					name = entry.m_name;
				}

				if( !string.IsNullOrEmpty( entry.m_description ) )
				{
					description = entry.m_description;
				}

				if( entry.m_portrait != null )
				{
					portrait = entry.m_portrait;
					// An entry portrait is also placed centred, as description-background
					// portraits are.
					showDescriptionBackground = true;
				}

				// Non-monster, non-achievement categories write into the shared description box.
				GUIText textBox = m_textDescription;

				// For monsters, we either put data in the monsters GUIText box, or the passed GUIText box, and also update
				// the description with the challenge data - since this can be shown in either text box.
				if( m_category == eCategory.Monsters )
				{
					// Indexes GetMonsters directly, which has the same order as the monster entry
					// list.
					SystemLibrary.LibraryEntryMonster monster = SystemLibrary.GetMonsters()[ selected ];

					bool hasPassed = false;
					// A blank line separates any prefab or entry description from the challenge
					// text.
					if( !String.IsNullOrEmpty( description ) )
					{
						description += "\n\n";
					}

					// A high score of 0 counts as not attempted.
					if( monster.GetHighScore() == 0 )
					{
						description += m_stringHeroChallengeNotAttempted;
					}
					else
					{
						description += string.Format( m_stringHeroChallenge, monster.GetLastScore(), monster.GetHighScore() );

						if( !Singleton<SystemDebug>.Get.m_challengeModeHidePassedFeature )
						{
							// For example, a high score of 300 against a target of 250 counts as
							// passed and uses the passed text box.
							hasPassed = monster.GetHighScore() >= monster.m_targetScore;
						}
					}

					if( hasPassed )
					{
						textBox = m_textDescriptionMonsterPassed;
						m_textDescriptionMonster.gameObject.SetActive( false );
					}
					else
					{
						textBox = m_textDescriptionMonster;
						m_textDescriptionMonsterPassed.gameObject.SetActive( false );
					}
					m_textDescription.gameObject.SetActive( false );
					m_textTitleAchievement.gameObject.SetActive( false );
					m_textDescriptionAchievement.gameObject.SetActive( false );
					m_portrait.gameObject.SetActive( true );
				}
				else if( m_category == eCategory.Achievements ) // For achievements, we use the title textmesh.
				{
					m_portrait.gameObject.SetActive( false );
					m_textDescriptionMonster.gameObject.SetActive( false );
					m_textDescriptionMonsterPassed.gameObject.SetActive( false );
					m_textTitleAchievement.gameObject.SetActive( true );
					m_textDescriptionAchievement.gameObject.SetActive( true );
					textBox = m_textDescriptionAchievement;
					m_textTitleAchievement.SetText( entry.m_prefab.GetComponent<AchievementData>().m_displayName );
				}
				else // In other categories, we make sure monster GUIText boxes are hidden.
				{
					m_portrait.gameObject.SetActive( true );
					m_textDescriptionMonster.gameObject.SetActive( false );
					m_textDescriptionMonsterPassed.gameObject.SetActive( false );
					m_textTitleAchievement.gameObject.SetActive( false );
					m_textDescriptionAchievement.gameObject.SetActive( false );
				}

				// With a description the summary is hidden and the chosen box shows it; without
				// one the summary stays up.
				if( !string.IsNullOrEmpty( description ) )
				{
					m_textCategorySummary.gameObject.SetActive( false );
					textBox.gameObject.SetActive( true );
					textBox.SetText( description );
				}
				else
				{
					m_textCategorySummary.gameObject.SetActive( true );
					textBox.gameObject.SetActive( false );
				}

				if( portrait != null )
				{
					m_textCategorySummary.gameObject.SetActive( false );

					// If key already exists, remove it first, otherwise will throw an exception about existing key as we call AddAnimation below.
					if( m_portrait.GetAnimation( portrait.name ) != null )
					{
						m_portrait.RemoveAnimation( m_portrait.GetAnimation( portrait.name ).clip );
					}

					m_portrait.AddAnimation( portrait );

					// Stop animation in case the portrait previously had an animation and so has stopped prematurely.
					m_portraitAnimatingPlayer.StopAnim();

					m_portrait.Play( portrait.name );

					// Description-background portraits are reset to zero offset and centred.
					if( showDescriptionBackground )
					{
						m_portraitSprite.offset = Vector2.zero;
						m_portraitSprite.anchor = exPlane.Anchor.MidCenter;
					}
					else
					{
						// Height of the first frame's trimmed atlas rect; a BotCenter portrait
						// moves down half of it, so a height of 40 lowers it by 20.
						float height = portrait.frameInfos[ 0 ].atlas.elements[ portrait.frameInfos[ 0 ].index ].trimRect.height;
						if( m_portraitSprite.anchor == exPlane.Anchor.BotCenter )
						{
							m_portraitSprite.offset += new Vector2( 0, -height * 0.5f );
						}
					}

					// get entry data offset and apply this to the current portraitSprite settings.
					m_portraitSprite.offset += entry.m_portraitOffset;
				}
				else
				{
					m_portrait.gameObject.SetActive( false );
				}

				// Viewing a found entry clears its new flag for the primary user and refreshes the
				// library-wide new state.
				if( discovered )
				{
					UserData primaryUser = Singleton<SystemUsers>.Get.GetPrimaryUser();
					if( primaryUser )
					{
						// Sync data is looked up by the user's uid.
						entry.m_usersSyncData[ primaryUser.GetUid() ].m_new = false;
					}

					SystemLibrary.UpdateHasNewEntries();
				}
			}
		}
	}

	/// <summary>
	/// Hides every detail panel, including the portrait and progress bar, leaving the summary as it
	/// was.
	/// </summary>
	private void HideEntryDescriptions()
	{
		m_portrait.gameObject.SetActive( false );
		m_textDescription.gameObject.SetActive( false );
		m_textDescriptionMonster.gameObject.SetActive( false );
		m_textDescriptionMonsterPassed.gameObject.SetActive( false );
		m_textTitleAchievement.gameObject.SetActive( false);
		m_textDescriptionAchievement.gameObject.SetActive( false ); 
		m_progressBar.gameObject.SetActive( false );
	}

	#region SelectionHandling

	/// <summary>
	/// Monsters are copied into a new base-typed list on each call; other categories return
	/// SystemLibrary's lists.
	/// </summary>
	private List<SystemLibrary.LibraryEntry> GetCategoryEntries( eCategory category )
	{
		switch( category )
		{
		case eCategory.Monsters:
			return SystemLibrary.GetMonsters().ConvertAll( item => item as SystemLibrary.LibraryEntry );

		case eCategory.Weapons:
			return SystemLibrary.GetWeapons();

		case eCategory.Items:
			return SystemLibrary.GetItems();

		case eCategory.Objects:
			return SystemLibrary.GetProps();

		case eCategory.Achievements:
			if( GetShowAchievements() )
			{
				return GetAchievementList();
			}
			// Achievements while hidden, and Count, fall through to the exception.
			break;
		}
		throw new Exception( "Library: returned null category: " + category.ToString() );
	}

	/// <summary>
	/// Monsters and shown achievements have their own menus and builders; every other category uses
	/// the generic item list.
	/// </summary>
	private void SetCategory( eCategory category )
	{
		m_category = category;

		if( m_category == eCategory.Monsters )
		{
			SetCategoryMonsters();
		}
		else if( m_category == eCategory.Achievements && GetShowAchievements() )
		{
			SetCategoryAchievements();
		}
		else
		{
			m_states.SetState( "Item" );

			List<SystemLibrary.LibraryEntry> items = GetCategoryEntries( category );

			m_menuItems.Clear();
			if( items != null )
			{
				// Index of the first found entry, or -1 when none is found, passed to
				// SetSelectedItem.
				int firstDiscovery = -1;
				for( int i = 0; i < items.Count; ++i )
				{
					SystemLibrary.LibraryEntry entry = items[ i ];
					bool discovered = entry.IsFound();
					bool isNew = entry.IsNew();

					string itemName = null;
					if( discovered || m_category == eCategory.Achievements )
					{
						itemName = entry.m_name;
						if( firstDiscovery < 0 )
						{
							firstDiscovery = i;
						}
					}
					else
					{
						// Undiscovered entries are listed by placeholder text rather than their
						// name.
						itemName = "Undiscovered";
					}

					// If cannot find name in text data, use the prefab instead.
					if( String.IsNullOrEmpty( itemName ) && entry.m_prefab != null )
					{
						switch( m_category )
						{
						case eCategory.Weapons:
							itemName = entry.m_type;

							if( String.IsNullOrEmpty( itemName ) )
							{
								Weapon weapon = entry.m_prefab.GetComponent<Weapon>();
								if( weapon != null )
								{
									itemName = entry.m_prefab.GetComponent<Weapon>().m_weaponName;
								}
							}
							break;

						case eCategory.Items:
							Powerup powerup = entry.m_prefab.GetComponent<Powerup>();
							if( powerup != null )
							{
								itemName = powerup.GetDisplayName();
							}
							break;
						}
					}

					// The prefab's object name is the last fallback for an empty name.
					if( String.IsNullOrEmpty( itemName ) && entry.m_prefab != null )
					{
						itemName = entry.m_prefab.name;
					}

					// Index 4 named Flame Sword becomes 05 Flame Sword; the name is first passed
					// through Truncate( 22 ).
					itemName = string.Format( "{0:D2} {1}", i + 1, itemName.Truncate( 22 ) );

					MenuTextMenuItem item = m_menuItems.AddItem( new MenuTextMenuItemData( )
                        {
                            m_text = itemName,
                            m_prefabMenuItem = discovered ? null : m_prefabItemUndiscovered,
                            m_enabled = true,
                            m_visible = true,
							m_message = m_category == eCategory.Monsters ? "MsgChallenge" : string.Empty
                        });

					// Only rows that are MenuItemLibrary show the new marker.
					MenuItemLibrary item2 = item as MenuItemLibrary;
					if( item2 != null )
					{
						item2.SetNew( isNew );
					}
				}

				m_menuItems.SetSelectedItem( firstDiscovery );
			}
		}
	}

	private void SetCategoryMonsters()
	{
		m_states.SetState( "Monster" );

		List<SystemLibrary.LibraryEntryMonster> monsters = SystemLibrary.GetMonsters();

		// All three lists are cleared so none keeps rows from a previous category.
		m_menuItems.Clear();
		m_menuItemsMonster.Clear();
		m_menuItemsAchievements.Clear();

		if( monsters != null )
		{
			int firstDiscovery = -1;
			for( int i = 0; i < monsters.Count; ++i )
			{
				SystemLibrary.LibraryEntryMonster entry = monsters[ i ];
				bool discovered = entry.IsFound();

				if( discovered && firstDiscovery < 0 )
				{
					firstDiscovery = i;
				}

				// Rows are added without text; SetMonster fills each from the monster's Player and
				// entry, and selecting one sends MsgChallenge.
				MenuTextMenuItem item = m_menuItemsMonster.AddItem( new MenuTextMenuItemData( )
                    {
                        m_enabled = true,
                        m_visible = true,
						m_message = "MsgChallenge"
                    });

				MenuItemLibraryMonster menuItem = item as MenuItemLibraryMonster;
				menuItem.SetMonster( entry.m_prefab.GetComponent<Player>(), entry );
			}

			// Selects the first found monster, or -1 when none is found.
			m_menuItemsMonster.SetSelectedItem( firstDiscovery );
		}
	}

	private void StartChallenge()
	{
		// Reads m_category's list, and takes the row index from the monster menu.
		List<SystemLibrary.LibraryEntry> items = GetCategoryEntries( m_category );

		// get selected
		int selected = m_menuItemsMonster.GetSelectedId();

		SystemLibrary.LibraryEntry entry = items[ selected ];
		if( entry != null && entry.IsFound() && entry.m_prefab != null )
		{
			Player player = entry.m_prefab.GetComponent<Player>();
			if( player != null ) 
			{
				// The controller that last acted on the row is passed on; None is logged but the
				// challenge still starts.
				eController controllerId = m_menuItemsMonster.GetItemLastActionController( selected );
				if( controllerId == eController.None )
				{
					Debug.LogError( "No controller Found" );
				}

				// The monster menu is deactivated and its indicator hidden before
				// SystemMenu.StartChallengeMode takes over.
				m_menuItemsMonster.SetActive( false );
				m_menuItemsMonster.HideIndicator();
				SystemMenu.StartChallengeMode( player, controllerId );
			}
		}
	}

	private void SetCategoryAchievements()
	{
		m_states.SetState( "Achievements" );

		List<SystemLibrary.LibraryEntry> achievements = GetCategoryEntries( eCategory.Achievements );

		m_menuItems.Clear();
		m_menuItemsMonster.Clear();
		m_menuItemsAchievements.Clear();

		if( achievements != null )
		{
			for( int i = 0; i < achievements.Count; ++i )
			{
				SystemLibrary.LibraryEntry entry = achievements[ i ];

				MenuTextMenuItem item = m_menuItemsAchievements.AddItem( new MenuTextMenuItemData( )
					{
						m_enabled = true,
						m_visible = true
					});

                MenuItemLibraryAchievement menuItem = item as MenuItemLibraryAchievement;
				// Each row gets the achievement's data and whether it is found; unfound
				// achievements are still listed.
				menuItem.SetAchievement( entry.m_prefab.GetComponent<AchievementData>(), entry.IsFound() );
			}

			// The first achievement is selected whether or not any is found.
			m_menuItemsAchievements.SetSelectedItem( 0 );
		}
	}

	#endregion

	#region MessageHandling

	/// <summary>
	/// These handlers are reached by message name from category rows and each rebuilds the list for
	/// its category.
	/// </summary>
	private void MsgCategoryMonsters()
	{
		SetCategory( eCategory.Monsters );
	}

	private void MsgCategoryWeapons()
	{
		SetCategory( eCategory.Weapons );
	}

	private void MsgCategoryItems()
	{
		SetCategory( eCategory.Items );
	}

	private void MsgCategoryObjects()
	{
		SetCategory( eCategory.Objects );
	}

	private void MsgCategoryAchievements()
	{
		SetCategory( eCategory.Achievements );
	}

	private void MsgBack()
	{
		// Entering Back makes OnEnterState save all users.
		m_states.SetState( "Back" );
	}

	private void MsgChallenge()
	{
		// Sent by monster rows through their MsgChallenge message.
		StartChallenge();
	}

	#endregion

	#region Helpers

	/// <summary>
	/// Achievements show only when the achievement system is enabled and the platform is PC.
	/// </summary>
	private bool GetShowAchievements()
	{
		return SystemAchievements.Enabled && Constants.Platform == ePlatform.PC;
	}

	/// <summary>
	/// Built once by SystemAchievements and cached, so later calls return the same list.
	/// </summary>
	private List<SystemLibrary.LibraryEntry> GetAchievementList()
	{
		if( m_achievementList == null )
		{
			m_achievementList = SystemAchievements.CreateLibraryEntryList();
		}

		return m_achievementList;
	}

	// We delay material copy, as the portrait we copy material from needs to init the material first.
	private IEnumerator CoroutineOnSelectMonster( Renderer portraitRenderer, Renderer sourceRenderer )
	{
		// Waiting until end of frame gives the source renderer time to set up its material before
		// it is copied.
		yield return new WaitForEndOfFrame();
		portraitRenderer.material = sourceRenderer.sharedMaterial;

		yield break;
	}
	#endregion

	// -----

	private List<SystemLibrary.LibraryEntry> m_achievementList = null;
}
