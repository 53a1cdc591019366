/*
 * Builds a text menu from serialized item data: one item object is instantiated per entry, laid
 * out in a grid of columns and rows, and the selection is driven each frame by controller and
 * mouse input. Two lists are kept. m_itemsAll holds every created item in creation order and is
 * indexed by the "item id" methods. m_items holds only the shown items, and m_selectedItem, the
 * row/column math and the layout all index into it. Start builds the items from m_itemsData unless
 * already initialised, then creates scroll arrows. Update reads input, moves the selection,
 * adjusts m_scrollOffset and then calls UpdateItemPositions and UpdateIndicatorPos.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-item settings, read by AddItem and InsertItem and passed to the item's Initialise; a null
/// m_prefabMenuItem makes both methods use the menu's default prefab.
/// </summary>
[System.Serializable]
public class MenuTextMenuItemData
{
	public bool m_enabled = false;
	public MenuTextMenuItem m_prefabMenuItem = null;
	public string m_text = string.Empty;
	public bool m_visible = true;
	public string m_message = string.Empty;
	/// <summary>
	/// The default of ~0 sets every bit, so the item matches any platform; AddItem skips an item
	/// whose mask shares no bit with Constants.Platform.
	/// </summary>
	[BitMask(typeof(ePlatform))]
    public ePlatform m_platforms = (ePlatform)(~0);
}


/// <summary>
/// Items are placed row-major: list index i sits in row i / m_columns and column i % m_columns, so
/// with 3 columns index 4 is row 1, column 1.
/// </summary>
public class MenuTextMenu : MonoBehaviour
{
    /// <summary>
    /// Minimum seconds between mouse-driven scroll steps in Update, so hovering over a scroll band
    /// moves at most one row every 0.2 s.
    /// </summary>
    private static readonly float SCROLL_DELAY = 0.2f;

    [SerializeField]
    private GameObject m_owner = null;

    [SerializeField]
    private MenuTextMenuItem m_prefabMenuItemDefault = null;

    [SerializeField]
    private float m_itemSpacing = 10.0f;

    /// <summary>
    /// Divisor of every row and column calculation, so it must be at least 1.
    /// </summary>
    [SerializeField]
    private int m_columns = 1;

    [SerializeField]
    private float m_columnSpacing = 10.0f;

    /// <summary>
    /// Zero or less turns scrolling off. A positive value shows rows m_scrollOffset through
    /// m_scrollOffset + m_maxItems inclusive, which is m_maxItems + 1 rows; with 3 and offset 0,
    /// rows 0 to 3 are shown.
    /// </summary>
    [SerializeField]
    private int m_maxItems = 0;

    [SerializeField]
    private GameObject m_prefabArrow = null;

    [SerializeField]
    private Vector2 m_arrowOffset = Vector2.zero;

    [SerializeField]
    private GameObject m_prefabIndicator = null;

    /// <summary>
    /// When set, disabled items are kept out of m_items and deactivated, both when added and in
    /// SetItemEnabled.
    /// </summary>
    [SerializeField]
    private bool m_hideDisabledItems = false;

    [SerializeField]
    private bool m_primaryUserOnly = false;

    /// <summary>
    /// When set, Start colours both arrows with the default prefab's selected colour.
    /// </summary>
    [SerializeField]
    private bool m_autoTintArrow = true;

    [SerializeField]
    public List<MenuTextMenuItemData> m_itemsData = new List<MenuTextMenuItemData>();

    /// <summary>
    /// Update returns at once while this is false.
    /// </summary>
    private bool m_active = true;
    private bool m_initialised = false;
    /// <summary>
    /// Set by SetPrimaryControllerOnly: the MenuInputDown overloads then read only the primary
    /// user's controller, and Update skips all mouse handling.
    /// </summary>
    private bool m_primaryControllerOnly = false;

    private List<MenuTextMenuItem> m_items = new List<MenuTextMenuItem>();
    private List<MenuTextMenuItem> m_itemsAll = new List<MenuTextMenuItem>();
    /// <summary>
    /// Index into m_items, not m_itemsAll; -1 means nothing is selected.
    /// </summary>
    private int m_selectedItem = -1;
    /// <summary>
    /// First row shown when m_maxItems limits the rows.
    /// </summary>
    private int m_scrollOffset = 0;

    /// <summary>
    /// -1 means the menu belongs to no player: Update then takes Action/Start from any controller
    /// and uses the mouse whenever it is active.
    /// </summary>
    int m_playerId = -1;

    private GameObject m_arrowUp = null;
    private GameObject m_arrowDown = null;

    private GameObject m_indicator = null;

    float m_timeSinceScroll = 0.0f;

    /// <summary>
    /// Run once, after the items are built, at the end of Initialise.
    /// </summary>
    private List<System.Action> m_actionsOnInitialise = new List<System.Action>();

    //////////////////////////////////////////////////////////////////////////

    public void SetOwner(GameObject owner)
    {
        m_owner = owner;
    }

    /// <summary>
    /// Items are added before the callbacks run, so a callback already sees the full item lists.
    /// </summary>
    private void Initialise(GameObject owner)
    {
        m_initialised = true;

        m_owner = owner;

        foreach(MenuTextMenuItemData menuTextMenuItem in m_itemsData)
        {
            AddItem(menuTextMenuItem);
        }

        foreach(System.Action action in m_actionsOnInitialise)
        {
            action();
        }
    }

    public Color GetDefaultColor()
    {
        return m_prefabMenuItemDefault.GetColor();
    }
    public Color GetDefaultColorSelected()
    {
        return m_prefabMenuItemDefault.GetColorSelected();
    }

    public void SetDefaultMenuItemPrefab( MenuTextMenuItem prefab )
    {
        m_prefabMenuItemDefault = prefab;
    }

    /// <summary>
    /// Indexes m_itemsData and changes only the data, so it affects items built from that entry
    /// afterwards, not ones already created.
    /// </summary>
    public void SetItemPrefab(int itemId, MenuTextMenuItem prefab)
    {
        if (m_itemsData.IsIndexValid(itemId))
        {
            m_itemsData[itemId].m_prefabMenuItem = prefab;
        }

    }


    public void SetPrimaryControllerOnly()
    {
        m_primaryControllerOnly = true;
    }

    /// <summary>
    /// Passed to every item, hidden ones included; items created later get the id through their
    /// Initialise.
    /// </summary>
    public void SetPlayerId(int playerId)
    {
        m_playerId = playerId;
        foreach (MenuTextMenuItem menuItem in m_itemsAll)
        {
            menuItem.SetPlayerId(m_playerId);
        }
    }

    /// <summary>
    /// itemId is an index into the shown items; out-of-range values are ignored. OnSelect gets true
    /// here, while input-driven moves in Update pass false. The indicator is moved even when the
    /// selection does not change.
    /// </summary>
    public void SetSelectedItem(int itemId)
    {
        if (m_items.IsIndexValid(itemId))
        {
            int lastSelected = m_selectedItem;
            m_selectedItem = itemId;
            if (lastSelected != itemId)
            {
                if (m_items.IsIndexValid(lastSelected))
                    m_items[lastSelected].OnDeselect();
                m_items[m_selectedItem].OnSelect(true);
            }
            UpdateIndicatorPos();
        }
    }

    public int GetSelectedId()
    {
        return m_selectedItem;
    }

    /// <summary>
    /// Empty when nothing is selected.
    /// </summary>
    public string GetSelectedString()
    {
        if (m_items.IsIndexValid(m_selectedItem))
        {
            return m_items[m_selectedItem].GetText();
        }
        return string.Empty;
    }

    public void SetSelectedString(string text)
    {
        if (m_items.IsIndexValid(m_selectedItem))
        {
            m_items[m_selectedItem].SetText(text);
        }
    }

    /// <summary>
    /// Uses the item id over all items, unlike SetSelectedString, which works on the current
    /// selection.
    /// </summary>
    public void SetItemString(int itemId, string text)
    {
        if (m_itemsAll.IsIndexValid(itemId))
        {
            m_itemsAll[itemId].SetText(text);
        }
    }

    /// <summary>
    /// An id out of range gives eController.None.
    /// </summary>
    public eController GetItemLastActionController(int allItemsId)
    {
        if (m_itemsAll.IsIndexValid(allItemsId))
        {
            return m_itemsAll[allItemsId].GetLastActionController();
        }
        return eController.None;
    }

    /// <summary>
    /// Without m_hideDisabledItems only the item's own state changes and it stays selectable by
    /// index. With it, the list changes and the selected index is found again by object: with A, B,
    /// C shown and C selected at 2, disabling B moves C to index 1 and FindIndex yields 1.
    /// </summary>
    public void SetItemEnabled(int itemId, bool enabled)
    {
        if (m_itemsAll.IsIndexValid(itemId))
        {
            m_itemsAll[itemId].SetEnabled(enabled);
            if (m_hideDisabledItems)
            {
                // Taken before the list changes, so the selection can follow the same object
                // afterwards.
                MenuTextMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;
                if (!enabled)
                {
                    m_items.Remove(m_itemsAll[itemId]);
                    m_itemsAll[itemId].gameObject.SetActive(false);
                }
                else if (!m_items.Contains(m_itemsAll[itemId]))
                {
                    // GetVisibleInsertIndex keeps m_items in the same order as m_itemsAll.
                    m_items.Insert(GetVisibleInsertIndex(itemId), m_itemsAll[itemId]);
                    m_itemsAll[itemId].gameObject.SetActive(true);
                }

                UpdateItemPositions();

                m_selectedItem = m_items.FindIndex(item => item == oldSelectedItem);
                // The selected item itself was removed, or nothing was selected.
                if (m_selectedItem < 0)
                    SelectFirstEnabledItem();
            }
        }
    }

    /// <summary>
    /// Does nothing unless the visibility actually changes, and acts whatever m_hideDisabledItems
    /// is; the selection follows the same object as in SetItemEnabled.
    /// </summary>
    public void SetItemVisible(int itemId, bool visible)
    {
        if (m_itemsAll.IsIndexValid(itemId) && m_itemsAll[itemId].GetVisible() != visible)
        {
            m_itemsAll[itemId].SetVisible(visible);
            MenuTextMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;

            if (!visible)
            {
                m_items.Remove(m_itemsAll[itemId]);
                m_itemsAll[itemId].gameObject.SetActive(false);
            }
            else if (!m_items.Contains(m_itemsAll[itemId]))
            {
                m_items.Insert(GetVisibleInsertIndex(itemId), m_itemsAll[itemId]);
                m_itemsAll[itemId].gameObject.SetActive(true);
            }

            UpdateItemPositions();

            m_selectedItem = m_items.FindIndex(item => item == oldSelectedItem);
            if (m_selectedItem < 0)
                SelectFirstEnabledItem();
        }
    }

    /// <summary>
    /// With the selection back at -1, the next AddItem makes its item the selection.
    /// </summary>
    public void Clear()
    {
        foreach (MenuTextMenuItem menuItem in m_itemsAll)
        {
            Destroy(menuItem.gameObject);
        }
        m_itemsAll.Clear();
        m_items.Clear();
        m_selectedItem = -1;
        m_scrollOffset = 0;
    }

    /// <summary>
    /// Counts shown items only, not hidden or disabled-and-hidden ones.
    /// </summary>
    public int GetItemCount()
    {
        return m_items.Count;
    }

    // Returns pointer of added menuItem
    public MenuTextMenuItem AddItem( MenuTextMenuItemData data )
    {
        // The owner is handed to each item's Initialise, so without one nothing is created.
        if (m_owner == null)
        {
            Debug.LogError("No owner for text menu when adding item "+data.m_text);
            return null;
        }

        // Check we are active
        bool wasActive = gameObject.activeSelf;
        // The menu's active state is restored before returning, on the platform-skip path as well
        // as the normal one.
        if (!wasActive)
        {
            gameObject.SetActive(true);
        }

        if ( (data.m_platforms & Constants.Platform) == 0)
        {
            gameObject.SetActive(wasActive);
            return null;
        }

        // The start position uses lossyScale-scaled spacing. With 2 columns, column spacing 10 and
        // scale 1, item 3 gets x = 10 * (1 - 0.5) = 5 and y = -10. UpdateItemPositions later
        // places items with unscaled spacing.
        GameObject prefab = (data.m_prefabMenuItem != null)? data.m_prefabMenuItem.gameObject : m_prefabMenuItemDefault.gameObject;
        //  Compute spacing based on current scale, so we're ok to edit in-game
        float spacingX = m_columnSpacing * transform.lossyScale.x;
        float spacingY = m_itemSpacing * transform.lossyScale.y;
        GameObject g = Instantiate(
            prefab.gameObject, 
            transform.position + new Vector3(
                spacingX * (GetColumn(m_items.Count) - (m_columns-1)*0.5f),
                -spacingY * GetRow(m_items.Count),
                0.0f),
             Quaternion.identity
        ) as GameObject;
        g.transform.parent = transform;
        // Reset after parenting so the item keeps its own size inside the menu.
        g.transform.localScale = Vector3.one;

        MenuTextMenuItem menuItem = g.GetComponent<MenuTextMenuItem>();

        // NOTE: Call initialisation before other stuff so to work out hotspot
        menuItem.Initialise(m_owner, data, m_playerId);

        m_itemsAll.Add(menuItem);

        // Add item
        if ( (m_hideDisabledItems && !menuItem.GetEnabled()) || !menuItem.GetVisible() )
        {
            menuItem.gameObject.SetActive(false);
        }
        else
        {
            m_items.Add(menuItem);
        }

        // Only while nothing is selected; this checks the component's enabled flag and sets the
        // selection to the last index of m_items.
        if (m_selectedItem == -1 && menuItem.enabled)
        {
            // Select item
            m_selectedItem = m_items.Count-1;
            menuItem.OnSelect(true);

        }

        UpdateItemPositions();

        // Reset active
        gameObject.SetActive(wasActive);


        return menuItem;
    }

    // Returns pointer of added menuItem.
    public MenuTextMenuItem InsertItem(int index, MenuTextMenuItemData data)
    {
        if (m_owner == null)
        {
            Debug.LogError("No owner for text menu when adding item " + data.m_text);
            return null;
        }

        // Check we are active
        bool wasActive = gameObject.activeSelf;
        if (!wasActive)
        {
            gameObject.SetActive(true);
        }

        GameObject prefab = (data.m_prefabMenuItem != null) ? data.m_prefabMenuItem.gameObject : m_prefabMenuItemDefault.gameObject;
        GameObject g = Instantiate(prefab.gameObject) as GameObject;
        g.transform.parent = transform;

        MenuTextMenuItem menuItem = g.GetComponent<MenuTextMenuItem>();

        // NOTE: Call initialisation before other stuff so to work out hotspot
        menuItem.Initialise(m_owner, data, m_playerId);

        m_items.Insert(index, menuItem);
        m_itemsAll.Insert(index, menuItem);

        // Keeps the selection on the same item: with 2 selected, inserting at 1 makes it 3. A
        // selection of -1 is never shifted.
        if (m_selectedItem >= index)
        {
            m_selectedItem++;
        }

        if (m_selectedItem == -1 && menuItem.enabled)
        {
            // Select item
            m_selectedItem = index;
            menuItem.OnSelect(true);
        }

        UpdateItemPositions();

        // Reset active
        gameObject.SetActive(wasActive);

        return menuItem;
    }


    //Remove Item from itemList based on index
    public void RemoveItem(int index)
    {
        if (m_itemsAll.IsIndexValid(index))
        {
            // The item is taken out of both lists before the object is destroyed, so no index in
            // m_items points at a dead item. The selection follows the selected item; if it was
            // removed, the first enabled item is chosen.
            MenuTextMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;
            m_items.Remove(m_itemsAll[index]);
            Destroy(m_itemsAll[index].gameObject);

            m_itemsAll.RemoveAt(index);

            m_selectedItem = m_items.FindIndex(item => item == oldSelectedItem);
            if (m_selectedItem < 0)
                SelectFirstEnabledItem();
        }

        // Runs even when the index was out of range.
        UpdateItemPositions();
    }

    /// <summary>
    /// Visible count times unscaled spacing, ignoring columns: 4 items at spacing 10 give 40 even
    /// in two columns.
    /// </summary>
    public float GetHeightApprox()
    {
        float height = 0f;

        height = m_itemSpacing * m_items.Count;

        return height;
    }

    /// <summary>
    /// Stops input handling in Update and tells the shown items; items hidden in m_itemsAll are not
    /// told.
    /// </summary>
    public void SetActive(bool active)
    {
        m_active = active;
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].SetMenuActive(active);
        }
    }
    
    /// <summary>
    /// Lasts only until UpdateIndicatorPos next runs with a valid selection, which Update does at
    /// the end of every frame it is active.
    /// </summary>
    public void HideIndicator()
    {
        if (m_indicator != null)
        {
            m_indicator.SetActive(false);
        }
    }

    /// <summary>
    /// With no enabled item, the selection is left unchanged and may stay at -1.
    /// </summary>
    public void SelectFirstEnabledItem()
    {
        for (int i = 0; i < m_items.Count; i++)
        {
            if (m_items[i].GetEnabled())
            {
                SetSelectedItem(i);
                break;
            }
        }
    }

    /// <summary>
    /// Same scan as NextColumn, without moving the selection: true if an enabled item lies to the
    /// right in the same row.
    /// </summary>
    public bool HasNextColumn()
    {
        int index = m_selectedItem;
        while (index + 1 < m_items.Count && GetColumn(index) < m_columns-1 )
        {
            index += 1;
            if (m_items[index].GetEnabled())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Same scan as PrevColumn, without moving the selection.
    /// </summary>
    public bool HasPrevColumn()
    {
        int index = m_selectedItem;
        while ( index > 0 && GetColumn(index) > 0 )
        {
            index -= 1;
            if (m_items[index].GetEnabled())
                return true;
        }
        return false;
    }

    public void RegisterInitCallback(System.Action callback)
    {
        // Callbacks only run in Initialise, which runs once from Start, so one registered after
        // Start never runs.
        m_actionsOnInitialise.Add(callback);
    }

    /// <summary>
    /// Removes every delegate whose Target is obj, which matches instance methods of that object;
    /// static methods and closures have other targets and stay registered.
    /// </summary>
    public void UnregisterInitCallback(Object obj)
    {
        m_actionsOnInitialise.RemoveAll(toRemove => toRemove.Target == obj);
    }

    void Start()
    {
        if (!m_initialised)
        {
            Initialise(m_owner);
        }

        // Arrows exist only when rows are limited and a prefab is set. The up arrow sits one
        // spacing above the origin. The down arrow sits at -(m_maxItems + 1) spacings, one row
        // below the last shown row, e.g. y = -40 for 3 rows max and spacing 10.
        if (m_maxItems > 0 && m_prefabArrow != null)
        {
            m_arrowUp = Instantiate(
                m_prefabArrow,
                transform.position + (Vector3)m_arrowOffset + Vector3.up * m_itemSpacing,
                Quaternion.identity
                ) as GameObject;
            m_arrowUp.transform.parent = transform;
            if (m_prefabMenuItemDefault != null && m_autoTintArrow)
            {
                m_arrowUp.GetComponent<exSprite>().color = m_prefabMenuItemDefault.GetColorSelected();
            }
            m_arrowUp.SetActive(false);

            m_arrowDown = Instantiate(
                m_prefabArrow,
                transform.position + (Vector3)m_arrowOffset + Vector3.up * (-m_itemSpacing * (m_maxItems + 1)),
                Quaternion.identity
                ) as GameObject;
            // The negative y scale flips the arrow sprite to point the other way.
            m_arrowDown.transform.localScale = new Vector3(1.0f, -1.0f, 1.0f);
            m_arrowDown.transform.parent = transform;
            if (m_prefabMenuItemDefault != null && m_autoTintArrow)
            {
                m_arrowDown.GetComponent<exSprite>().color = m_prefabMenuItemDefault.GetColorSelected();
            }
            // Both arrows start hidden; UpdateItemPositions shows each one only when rows are cut
            // off on its side.
            m_arrowDown.SetActive(false);
        }
    }

    void Update()
    {
        // No input is read while the menu is inactive, nothing is selected, or the selected item
        // is busy with an action.
        if (!m_active || !m_items.IsIndexValid(m_selectedItem) || m_items[m_selectedItem].GetActioning())
        {
            return;
        }


        m_timeSinceScroll += Time.deltaTime;

        int lastSelected = m_selectedItem;

        eController controllerId;
        bool action = false;
        // A human player's menu reads only that player's input and reports that player's
        // controller; otherwise any controller counts and the one that pressed is reported.
        if (SystemPlayers.GetPlayerIdValid(m_playerId) && SystemPlayers.GetPlayer(m_playerId).IsHuman)
        {
            action = MenuInputDown(eInput.Action, m_playerId) || MenuInputDown(eInput.Start, m_playerId);
            controllerId = SystemPlayers.GetPlayer(m_playerId).ControllerId;

        }
        else
        {
            action = MenuInputDown(eInput.Action, out controllerId) || MenuInputDown(eInput.Start, out controllerId);
        }
        bool mouseScrollUp = false;
        bool mouseScrollDown = false;

        bool mouseOverAnyItem = false;
        bool mouseOverMenu = false;
        PlayerData playerInMouse = SystemPlayers.GetPlayerWithController(eController.Mouse);
        if (!m_primaryControllerOnly)
        {
            // Mouse handling runs when the mouse is active and the menu has no player, or when the
            // player holding the mouse is this menu's player.
            if((SystemInput.GetMouseActive() && m_playerId < 0) || (playerInMouse != null && playerInMouse.Id == m_playerId))
            {
                int selectedIndex = -1;
                float closestSelectedIndex = float.MaxValue;
                Rect scrollOverArea = new Rect(0,0,0,0);
                // Walks the shown items only, from the first item of row m_scrollOffset up to row
                // m_scrollOffset + m_maxItems, building scrollOverArea as the union of their
                // hotspots.
                for (int i = m_scrollOffset * m_columns; i < m_items.Count && (m_maxItems <= 0 || GetRow(i) <= m_scrollOffset + m_maxItems); i++)
                {
                    MenuTextMenuItem item = m_items[i];
                    Rect itemRect = item.GetHotspot();
                    if (i == m_scrollOffset * m_columns)
                    {
                        scrollOverArea = new Rect(itemRect);
                    }
                    scrollOverArea = scrollOverArea.Encapsulate(itemRect);

                    // Where hotspots overlap, the enabled item whose position is nearest the
                    // pointer, by squared distance, wins.
                    if (item != null && item.GetEnabled() && SystemInput.GetMouseOver(itemRect, m_playerId))
                    {
                        mouseOverAnyItem = true;
                        float distance = (SystemInput.GetMousePos() - (Vector2)item.transform.position).sqrMagnitude;
                        if (distance < closestSelectedIndex)
                        {
                            selectedIndex = i;
                            closestSelectedIndex = distance;
                        }
                    }
                }
                // Hovering moves the selection; lastSelected still holds the previous index for
                // the deselect.
                if (selectedIndex >= 0 && selectedIndex != m_selectedItem)
                {
                    m_selectedItem = selectedIndex;
                    m_items[lastSelected].OnDeselect();
                    m_items[m_selectedItem].OnSelect(false);
                }
                if (selectedIndex >= 0)
                {
                    m_items[selectedIndex].OnMouseOver(SystemInput.GetMousePos() - (Vector2)m_items[selectedIndex].transform.position);
                }

                // A mouse click over no item cancels the action, while a controller press in the
                // same frame still counts.
                if (!mouseOverAnyItem)
                {
                    if (SystemInput.InputDown(eInput.Action, eController.Mouse) || SystemInput.InputDown(eInput.Start, eController.Mouse))
                        action = false;
                }

                // 10-unit strips just beyond the top and bottom edges of the item area act as
                // scroll-up and scroll-down zones.
                mouseScrollUp = SystemInput.GetMouseOver(new Rect(scrollOverArea.xMin, scrollOverArea.yMax, scrollOverArea.width, 10.0f), m_playerId);
                mouseScrollDown = SystemInput.GetMouseOver(new Rect(scrollOverArea.xMin, scrollOverArea.yMin - 10.0f, scrollOverArea.width, 10.0f), m_playerId);

                mouseOverMenu = SystemInput.GetMouseOver(scrollOverArea, m_playerId);
            }
        }

        if (action)
        {
            if (m_items.IsIndexValid(m_selectedItem))
            {
                m_items[m_selectedItem].OnAction(controllerId);
            }
        }
        else
        {
            // Direction input is ignored while the pointer is over the items. Only one direction
            // is handled per frame, checked in the order Up, Down, Left, Right.
            if (!mouseOverMenu)
            {
                if (MenuInputDown(eInput.Up, m_playerId))
                {
                    if (PrevRow())
                    {
                        m_items[lastSelected].OnDeselect();
                        m_items[m_selectedItem].OnSelect(false);
                    }
                }
                else if (MenuInputDown(eInput.Down, m_playerId))
                {
                    if (NextRow())
                    {
                        m_items[lastSelected].OnDeselect();
                        m_items[m_selectedItem].OnSelect(false);
                    }
                }
                else if (MenuInputDown(eInput.Left, m_playerId))
                {
                    if (PrevColumn())
                    {
                        m_items[lastSelected].OnDeselect();
                        m_items[m_selectedItem].OnSelect(false);
                    }
                }
                else if (MenuInputDown(eInput.Right, m_playerId))
                {
                    if (NextColumn())
                    {
                        m_items[lastSelected].OnDeselect();
                        m_items[m_selectedItem].OnSelect(false);
                    }
                }
            }
        }

        // Scrolling logic only runs when the row count exceeds m_maxItems.
        if (m_maxItems > 0 && GetRow(m_items.Count) > m_maxItems )
        {
            if (mouseOverMenu || mouseScrollUp || mouseScrollDown)
            {
                // Mouse scrolling moves the window one row per SCROLL_DELAY and moves the
                // selection one row with it.
                if (m_timeSinceScroll > SCROLL_DELAY)
                {
                    lastSelected = m_selectedItem;
                    m_timeSinceScroll = 0.0f;
                    if (mouseScrollUp && m_scrollOffset > 0)
                    {
                        m_scrollOffset -= 1;
                        if (PrevRow())
                        {
                            m_items[lastSelected].OnDeselect();
                            m_items[m_selectedItem].OnSelect(false);
                        }
                    }
                    // The offset stops when the last row is in view: 1 column, 8 items (last row
                    // 7) and m_maxItems 3 allow offsets up to 4, showing rows 4 to 7.
                    if (mouseScrollDown && m_scrollOffset + m_maxItems < GetRow(m_items.Count - 1) )
                    {
                        m_scrollOffset += 1;
                        if (NextRow())
                        {
                            m_items[lastSelected].OnDeselect();
                            m_items[m_selectedItem].OnSelect(false);
                        }
                    }
                }
            }
			else if(m_maxItems < 2)
            {
                while (GetSelectedRow() < m_scrollOffset && m_scrollOffset > 0)
                {
                    m_scrollOffset -= 1;
                }
                while (GetSelectedRow() > m_maxItems + m_scrollOffset && m_scrollOffset + m_maxItems < GetRow(m_items.Count - 1))
                {
                    m_scrollOffset += 1;
                }
            }
			else
            {
                while (GetSelectedRow() -1 < m_scrollOffset && m_scrollOffset > 0)
                {
                    m_scrollOffset -= 1;
                }
                while (GetSelectedRow() +1 > m_maxItems + m_scrollOffset && m_scrollOffset + m_maxItems < GetRow(m_items.Count - 1))
                {
                    m_scrollOffset += 1;
                }
            }

            UpdateItemPositions();
        }

        UpdateIndicatorPos();
    }

    /// <summary>
    /// Rows outside the scroll window are deactivated. Shown items are placed by activeIndex, which
    /// counts only placed items, so the first shown row lands at the menu origin; the item's own
    /// GetOffset is added last.
    /// </summary>
    private void UpdateItemPositions()
    {
        bool hasHiddenItems = false;
        bool hasSurplusItems = false;
        int activeIndex = 0;

        for (int i = 0; i < m_items.Count; i++)
        {
            MenuTextMenuItem item = m_items[i];

            //Remove spacing from offsets to allow dynamic editing when in playmode
            if (m_maxItems > 0 && GetRow(i) < m_scrollOffset)
            {
                hasHiddenItems = true;
                item.gameObject.SetActive(false);
            }
            else if (m_maxItems > 0 && GetRow(i) > m_maxItems + m_scrollOffset)
            {
                hasSurplusItems = true;
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);
                item.transform.position = transform.position 
                    + new Vector3( 
                        m_columnSpacing * (GetColumn(activeIndex) - (m_columns-1)*0.5f),
                        GetRow(activeIndex) * (-m_itemSpacing), 
                        0.0f) 
                    + item.GetOffset();
                activeIndex++;
            }
        }

        if (m_arrowUp != null)
        {
            // Shown only when rows are scrolled off above; the down arrow likewise only when rows
            // lie below the window.
            m_arrowUp.SetActive(hasHiddenItems);
        }
        if (m_arrowDown != null)
        {
            m_arrowDown.SetActive(hasSurplusItems);
        }
    }

    /// <summary>
    /// The indicator is created on the first valid selection, then reused and moved; z is lowered
    /// by 1.1 relative to the item. Nothing happens without a valid selection.
    /// </summary>
    private void UpdateIndicatorPos()
    {
        if (m_prefabIndicator != null)
        {
            if (m_items.IsIndexValid(m_selectedItem))
            {
                Vector3 itemPos = m_items[m_selectedItem].transform.position;
                itemPos.z -= 1.1f;
                if (m_indicator == null)
                {
                    m_indicator = Instantiate(
                        m_prefabIndicator,
                        itemPos,
                        Quaternion.identity
                        ) as GameObject;

                }
                else
                {
                    m_indicator.SetActive(true);
                    m_indicator.transform.position = itemPos;
                }
                m_indicator.transform.parent = transform;
                m_indicator.transform.localScale = Vector3.one;

            }
        }
    }

    private int GetSelectedRow()
    {
        return m_selectedItem / m_columns; ;
    }

    private int GetSelectedColumn()
    {
        return m_selectedItem % m_columns;
    }

    private int GetRow(int item)
    {
        return item / m_columns;
    }

    private int GetColumn(int item)
    {
        return item % m_columns;
    }

    /// <summary>
    /// Counts the shown items with a smaller id. With ids 1 and 3 hidden, showing id 3 counts ids 0
    /// and 2 and inserts at 2.
    /// </summary>
    private int GetVisibleInsertIndex(int allItemsId)
    {
        int index = 0;
        for (int i = 0; i < allItemsId; i++)
        {
            if (m_items.Contains(m_itemsAll[i]))
                index++;
        }
        return index;
    }


    /// <summary>
    /// Steps down the same column, skipping disabled items.
    /// </summary>
    private bool NextRow()
    {
        int index = m_selectedItem;
        while (index + m_columns < m_items.Count)
        {
            index += m_columns;
            if (m_items[index].GetEnabled())
            {
                m_selectedItem = index;
                return true;
            }
        }
        // Fallback if different column has items (wrap around for irregular sized rows)
        if (m_columns > 1 && GetSelectedRow() < GetRow(m_items.Count-1))
        {
            // Selected row !(0, 0)
            for (int i = m_items.Count-1; i >= 0 && i > m_selectedItem; --i)
            {
                if (m_items[i].GetEnabled())
                {
                    m_selectedItem = i;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Steps up the same column, skipping disabled items.
    /// </summary>
    private bool PrevRow()
    {
        int index = m_selectedItem;
        while (index - m_columns >= 0)
        {
            index -= m_columns;
            if (m_items[index].GetEnabled())
            {
                m_selectedItem = index;
                return true;
            }
        }
        // Fallback if different column has items (wrap around for irregular sized rows)
        if (m_columns > 1 && GetSelectedRow() > 0)
        {
            // Scans backwards from just before the current row's first item. With 3 columns, from
            // item 4 with item 1 disabled, the scan starts at 2 and selects it.
            for (int i = m_selectedItem - GetColumn(m_selectedItem) - 1; i >= 0; --i)
            {
                if (m_items[i].GetEnabled())
                {
                    m_selectedItem = i;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Moves right within the current row only, skipping disabled items; it stops at the row's last
    /// column and never wraps.
    /// </summary>
    private bool NextColumn()
    {
        int index = m_selectedItem;
        while (index + 1 < m_items.Count && GetColumn(index) < m_columns-1)
        {
            index += 1;
            if (m_items[index].GetEnabled())
            {
                m_selectedItem = index;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves left within the current row only; column 0 stops the scan.
    /// </summary>
    private bool PrevColumn()
    {

        int index = m_selectedItem;
        while ( index > 0 && GetColumn(index) > 0)
        {
            index -= 1;
            if (m_items[index].GetEnabled())
            {
                m_selectedItem = index;
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// In primary-only mode, reads and reports the primary user's assigned controller, and returns
    /// false with eController.None when there is no primary user. Otherwise any controller counts
    /// and the one that pressed is reported.
    /// </summary>
    protected bool MenuInputDown(eInput input, out eController controllerId)
    {
        if (m_primaryControllerOnly)
        {
            UserData primaryUser = Singleton<SystemUsers>.Get.GetPrimaryUser();
            if(primaryUser != null)
            {
                controllerId = primaryUser.GetAssignedControllerId();
                return SystemInput.InputDown(input, controllerId);
            }

            controllerId = eController.None;
            return false;
        }

        return SystemInput.InputDown(input, out controllerId);
    }

    /// <summary>
    /// In primary-only mode the player id is ignored; with no primary user it falls back to reading
    /// playerId, unlike the other overload.
    /// </summary>
    protected bool MenuInputDown(eInput input, int playerId)
    {
        if (m_primaryControllerOnly)
        {
            UserData primaryUser = Singleton<SystemUsers>.Get.GetPrimaryUser();
            if (primaryUser != null)
            {
                return SystemInput.InputDown(input, primaryUser.GetAssignedControllerId());
            }
        }

        return SystemInput.InputDown(input, playerId);
    }
}
