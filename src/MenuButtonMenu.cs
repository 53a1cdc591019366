/*
 * Runs a grid menu of MenuButton components laid out in m_columns columns, handling selection from
 * directional input, Action/Start presses and mouse hover each frame while active. Two lists are
 * kept: m_itemsAll is the master list in insertion order, and m_items holds only the items
 * currently shown. Methods that take an item id for enabling, showing, removing or reading the
 * last controller index m_itemsAll. Selection, navigation and the row/column math index m_items.
 * Buttons receive the owner object when added, so SetOwner must run first. Start runs Initialise,
 * which adds the serialized instances and then fires the init callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuButtonMenu : MonoBehaviour
{
    #region public

    public MenuButtonMenu()
    {
    }

    /// <summary>
    /// The owner is passed to each button's Initialise when it is added; the MenuButtonData
    /// overloads of AddItem and InsertItem refuse to add anything while it is null.
    /// </summary>
    public void SetOwner(GameObject owner)
    {
        this.m_owner = owner;
    }

    /// <summary>
    /// Initialise the menu with an owner - MUST be called BEFORE menu is added to the scene.
    /// </summary>
    void Initialise(GameObject owner)
    {
        // Setting the flag first means Start skips this call on later checks; the owner given here
        // replaces any set earlier.
        m_initialised = true;
        this.m_owner = owner;

        // Null entries in the serialized list go through AddItem too, so they keep their slot in
        // both lists.
        foreach (MenuButton button in m_buttonInstances)
        {
            AddItem(button);
        }

        // Init callbacks fire after every serialized button has been added, so they can look up
        // items by index.
        foreach (Action action in m_actionsOnInitialise)
        {
            action();
        }
    }

    public void SetDefaultMenuButtonPrefab(MenuButton prefab)
    {
        m_prefabDefaultButton = prefab;
    }

    /// <summary>
    /// This replaces an entry in the serialized list only, so it affects the menu only if called
    /// before Initialise consumes that list; out-of-range ids are ignored.
    /// </summary>
    public void SetItemInstance(int itemId, MenuButton instance)
    {
        if (m_buttonInstances.IsIndexValid(itemId))
        {
            m_buttonInstances[itemId] = instance;
        }
    }

    /// <summary>
    /// Indexes the shown list, and null placeholder entries count as absent.
    /// </summary>
    public bool GetItemExists(int i)
    {
        return m_items.IsIndexValid(i) && m_items[i] != null;
    }

    /// <summary>
    /// Also requires the button's own enabled state; every navigation routine uses this test to
    /// skip disabled items.
    /// </summary>
    public bool GetItemCanBeSelected(int i)
    {
        return m_items.IsIndexValid(i) && m_items[i] != null && m_items[i].GetEnabled();
    }

    public void SetPlayerId(int playerId)
    {
        this.m_playerId = playerId;
    }

    /// <summary>
    /// itemId is an index into m_items. OnSelect fires only when the selection really changes, but
    /// the indicator is repositioned either way.
    /// </summary>
    public void SetSelectedItem(int itemId, bool animate = false)
    {
        if (GetItemCanBeSelected(itemId))
        {
            int prevSelectedItem = m_selectedItem;
            m_selectedItem = itemId;

            if (prevSelectedItem != itemId)
            {
                //items are not necessarily sorted, so only deselect them if they are in the menu
                if (GetItemCanBeSelected(prevSelectedItem))
                {
                    m_items[prevSelectedItem].OnDeselect();
                }
                m_items[m_selectedItem].OnSelect(instant: false);
            }

            UpdateIndicatorPos();

            // Only the animated path runs ChangeSelectedItem, which is also what fires the
            // selection-change callbacks.
            if (animate)
            {
                ChangeSelectedItem(prevSelectedItem);
            }
        }
    }

    public int GetSelectedId()
    {
        return this.m_selectedItem;
    }

    public MenuButton GetSelectedButton()
    {
        if (GetItemCanBeSelected(m_selectedItem))
        {
            return m_items[m_selectedItem];
        }

        return null;
    }

    public MenuButton GetButton(int itemId)
    {
        if (GetItemCanBeSelected(itemId))
        {
            return m_items[itemId];
        }

        return null;
    }

    /// <summary>
    /// Reads the master list, so the id here counts hidden items too; a missing or null entry
    /// yields eController.None.
    /// </summary>
    public eController GetItemLastActionController(int itemId)
    {
        if (m_itemsAll.IsIndexValid(itemId) && m_itemsAll[itemId] != null)
        {
            return m_itemsAll[itemId].GetLastActionController();
        }
        return eController.None;
    }

    /// <summary>
    /// Without m_hideDisabledItems a disabled item stays in m_items and navigation simply skips it.
    /// With it, the item is taken out of the shown list and its GameObject deactivated.
    /// </summary>
    public void SetItemEnabled(int itemId, bool enabled)
    {
        if (m_itemsAll.IsIndexValid(itemId) && m_itemsAll[itemId] != null)
        {
            m_itemsAll[itemId].SetEnabled(enabled);

            if (m_hideDisabledItems)
            {
                // The selected button object is remembered because removing or inserting shifts
                // indices in m_items.
                MenuButton oldSelectedItem = GetItemExists(m_selectedItem) ?
                    m_items[m_selectedItem] :
                    null;

                //add or remove to the sorted list of items using the master list as the source of truth

                //only hide
                if (!enabled)
                {
                    m_items.Remove(m_itemsAll[itemId]);
                    m_itemsAll[itemId].gameObject.SetActive(false);
                }
                //only show
                //if it doesn't exist or is different to what's stored in the master
                else if (!m_items.Contains(m_itemsAll[itemId]))
                {
                    // Inserted after the visible items that come before it in the master list.
                    m_items.Insert(GetItemsInsertIndex(itemId), m_itemsAll[itemId]);
                    m_itemsAll[itemId].gameObject.SetActive(true);
                }

                UpdateItemPositions();

                //update the original selected item
                m_selectedItem = m_items.FindIndex(item => item == oldSelectedItem);
                // For example, with m_items [A,B,C] and C selected at 2, disabling A leaves [B,C],
                // so FindIndex returns 1 and C stays selected; if the selected button itself was
                // removed, the first enabled item is chosen instead.
                if (m_selectedItem < 0)
                {
                    SelectFirstEnabledItem();
                }
            }
        }
    }

    /// <summary>
    /// Works whatever m_hideDisabledItems is set to, and does nothing when the item already has the
    /// requested visibility.
    /// </summary>
    public void SetItemVisible(int itemId, bool visible)
    {
        if (m_itemsAll.IsIndexValid(itemId) && m_itemsAll[itemId] != null && m_itemsAll[itemId].GetVisible() != visible)
        {
            m_itemsAll[itemId].SetVisible(visible);

            MenuButton oldSelectedItem = GetItemExists(m_selectedItem) ?
                m_items[m_selectedItem] :
                null;

            //add or remove to the sorted list of items using the master list as the source of truth

            //only hide
            if (!visible)
            {
                m_items.Remove(m_itemsAll[itemId]);
                m_itemsAll[itemId].gameObject.SetActive(false);
            }
            //only show
            //if it doesn't exist or is different to what's stored in the master
            else if (!m_items.Contains(m_itemsAll[itemId]))
            {
                // Re-showing an item puts it back at its master-list position among the shown
                // items rather than appending it.
                m_items.Insert(GetItemsInsertIndex(itemId), m_itemsAll[itemId]);
                m_itemsAll[itemId].gameObject.SetActive(true);
            }

            UpdateItemPositions();

            //update the original selected item
            m_selectedItem = m_items.FindIndex(item => item == oldSelectedItem);
            if (m_selectedItem < 0)
            {
                SelectFirstEnabledItem();
            }
        }
    }

    /// <summary>
    /// Remove all items from the menu (and destroy them).
    /// </summary>
    public void Clear()
    {
        // Every item in the master list is destroyed, hidden ones included, and both lists are
        // cleared.
        foreach (MenuButton item in m_itemsAll)
        {
            if (item != null)
            {
                Destroy(item.gameObject);
            }
        }
        m_items.Clear();
        m_itemsAll.Clear();

        // -1 means no selection, which lets the next added enabled item take the selection.
        m_selectedItem = -1;
        m_scrollOffset = 0;
    }

    public int GetItemCount()
    {
        return m_items.Count;
    }

    /// <summary>
    /// A missing owner only logs here; the button is still added and initialised with the null
    /// owner.
    /// </summary>
    public void AddItem(MenuButton buttonInstance)
    {
        if (m_owner == null)
        {
            Debug.LogError("No owner for text menu when adding item " + buttonInstance.name);
        }

        // The menu object's active state is saved, forced on while the item is set up, and
        // restored at the end.
        bool active = gameObject.activeSelf;
        if (!active)
        {
            gameObject.SetActive(true);
        }

        // A null instance is appended to both lists so that later master and shown indices stay in
        // step.
        if (buttonInstance == null)
        {
            m_items.Add(buttonInstance);
            m_itemsAll.Add(buttonInstance);
        }
        else
        {
            // Parented to the menu with its local scale reset, then given the owner.
            buttonInstance.transform.parent = this.transform;
            buttonInstance.transform.localScale = Vector3.one;
            buttonInstance.Initialise(m_owner);

            m_itemsAll.Add(buttonInstance);

            // An invisible item, or a disabled one while m_hideDisabledItems is set, goes into the
            // master list only and is deactivated.
            if ((m_hideDisabledItems && !buttonInstance.GetEnabled()) || !buttonInstance.GetVisible())
            {
                buttonInstance.gameObject.SetActive(false);
            }
            else
            {
                m_items.Add(buttonInstance);
            }

            // This tests the component's Behaviour.enabled flag, not GetEnabled. The new selection
            // is the last index of m_items.
            if (m_selectedItem == -1 && buttonInstance.enabled)
            {
                m_selectedItem = m_items.Count - 1;
                buttonInstance.OnSelect(instant: false);
            }
        }

        UpdateItemPositions();

        gameObject.SetActive(active);
    }

    /// <summary>
    /// When data.m_prefab is null, m_prefabDefaultButton is instantiated instead.
    /// </summary>
    public MenuButton AddItem(MenuButtonData data)
    {
        if (m_owner == null)
        {
            Debug.LogError("No owner for text menu when adding item " + data.m_prefab.name);
            return null;
        }

        bool active = gameObject.activeSelf;
        if (!active)
        {
            gameObject.SetActive(true);
        }

        GameObject prefabObject = data.m_prefab != null ? data.m_prefab.gameObject : m_prefabDefaultButton.gameObject;

        // Spacing is multiplied by the menu's world scale so that world-space offsets match the
        // configured local spacing.
        float YSpacing = m_rowSpacing * transform.lossyScale.y;
        float XSpacing = m_columnSpacing * transform.lossyScale.x;

        // The new button is placed at the grid slot for the next shown index, centred
        // horizontally. For example, with 3 columns and 4 shown items the slot is row 1, column 1,
        // so x offset = XSpacing*(1-1) = 0 and y offset = -YSpacing; with 2 columns, column 0 sits
        // at -0.5*XSpacing.
        GameObject newObject = (GameObject)GameObject.Instantiate(prefabObject.gameObject, base.transform.position + new Vector3(XSpacing * (GetColumn(m_items.Count) - (m_columns - 1) * 0.5f), -YSpacing * GetRow(m_items.Count), 0.0f), Quaternion.identity);

        newObject.transform.parent = this.transform;
        newObject.transform.localScale = Vector3.one;

        MenuButton newMenuItem = newObject.GetComponent<MenuButton>();
        newMenuItem.Initialise(m_owner, data);

        m_itemsAll.Add(newMenuItem);

        if ((m_hideDisabledItems && !newMenuItem.GetEnabled()) || !newMenuItem.GetVisible())
        {
            newMenuItem.gameObject.SetActive(false);
        }
        else
        {
            m_items.Add(newMenuItem);
        }

        if (m_selectedItem == -1 && newMenuItem.enabled)
        {
            m_selectedItem = m_items.Count - 1;
            newMenuItem.OnSelect(instant: false);
        }

        UpdateItemPositions();

        gameObject.SetActive(active);

        return newMenuItem;
    }

    public MenuButton InsertItem(int index, MenuButton instance)
    {
        return null;
    }

    /// <summary>
    /// The same index is used for both lists, so it positions the item identically in m_items and
    /// m_itemsAll.
    /// </summary>
    public MenuButton InsertItem(int index, MenuButtonData data)
    {
        if (m_owner == null)
        {
            Debug.LogError("No owner for text menu when adding item " + data.m_prefab.name);
            return null;
        }

        bool active = gameObject.activeSelf;
        if (!active)
        {
            gameObject.SetActive(true);
        }

        GameObject prefabObject = data.m_prefab != null ? data.m_prefab.gameObject : m_prefabDefaultButton.gameObject;
        GameObject newObject = (GameObject)GameObject.Instantiate(prefabObject.gameObject);

        newObject.transform.parent = this.transform;

        MenuButton newMenuItem = newObject.GetComponent<MenuButton>();
        newMenuItem.Initialise(m_owner, data);

        m_items.Insert(index, newMenuItem);
        m_itemsAll.Insert(index, newMenuItem);

        // Keeps the selection on the same button: with item 2 selected, inserting at 1 moves the
        // selection to 3.
        if (m_selectedItem >= index)
        {
            m_selectedItem++;
        }
        if (m_selectedItem == -1 && newMenuItem.enabled)
        {
            // The selection is set to the index of the inserted item.
            m_selectedItem = index;
            newMenuItem.OnSelect(instant: false);
        }

        UpdateItemPositions();

        gameObject.SetActive(active);

        return newMenuItem;
    }

    /// <summary>
    /// index is a master-list index. The button is removed from the shown list while the master
    /// entry still identifies it, then destroyed and dropped from the master list.
    /// </summary>
    public void RemoveItem(int index)
    {
        //remove from both lists, using the master list to dictate the item

        if (m_itemsAll.IsIndexValid(index))
        {
            MenuButton oldSelectedItem = GetItemExists(m_selectedItem) ?
                m_items[m_selectedItem] :
                null;

            m_items.Remove(m_itemsAll[index]);

            Destroy(m_itemsAll[index].gameObject);

            m_itemsAll.RemoveAt(index);

            //update the original selected item
            m_selectedItem = m_items.FindIndex(item => item == oldSelectedItem);
            if (m_selectedItem < 0)
            {
                SelectFirstEnabledItem();
            }
        }

        UpdateItemPositions();
    }

    /// <summary>
    /// This is row spacing times the shown item count, ignoring columns and scale: 5 items with
    /// spacing 10 give 50.
    /// </summary>
    public float GetHeightApprox()
    {
        float heightApprox = 0;
        heightApprox = m_rowSpacing * (float)m_items.Count;
        return heightApprox;
    }

    /// <summary>
    /// This flag gates only the input handling in Update. The GameObject's active state is left
    /// alone.
    /// </summary>
    public void SetActive(bool active)
    {
        this.m_active = active;
    }

    /// <summary>
    /// Get the first enabled item in the menu and sets it to be the selected one.
    /// </summary>
    public void SelectFirstEnabledItem()
    {
        // If no shown item is selectable, the selection is left as it was, possibly -1.
        for (int i = 0; i < m_items.Count; i++)
        {
            if (GetItemCanBeSelected(i))
            {
                SetSelectedItem(i);
                break;
            }
        }
    }

    /// <summary>
    /// Uses the same rightward walk within the current row as NextColumn but without moving the
    /// selection. With 3 columns and item 4 selected (row 1, column 1), only item 5 is checked.
    /// </summary>
    public bool HasNextColumn()
    {
        int prevSelectedItem = m_selectedItem;

        while (prevSelectedItem + 1 < m_items.Count && GetColumn(prevSelectedItem) < (m_columns - 1))
        {
            prevSelectedItem++;
            if (GetItemCanBeSelected(prevSelectedItem))
            {
                //has next column
                return true;
            }
        }

        //does not have next column
        return false;
    }

    /// <summary>
    /// Mirrors HasNextColumn leftward: with 3 columns and item 4 selected, only item 3 is checked.
    /// </summary>
    public bool HasPrevColumn()
    {
        int prevSelectedItem = m_selectedItem;

        while (prevSelectedItem > 0 && GetColumn(prevSelectedItem) > 0)
        {
            prevSelectedItem--;
            if (GetItemCanBeSelected(prevSelectedItem))
            {
                //has previous column
                return true;
            }
        }

        //does not have previous column
        return false;
    }

    public void RegisterInitCallback(Action callback)
    {
        m_actionsOnInitialise.Add(callback);
    }

    /// <summary>
    /// Removes callbacks whose delegate Target is obj, which covers callbacks bound to that
    /// object's instance methods.
    /// </summary>
    public void UnregisterInitCallback(UnityEngine.Object obj)
    {
        m_actionsOnInitialise.RemoveAll(toRemove => toRemove.Target == obj);
    }

    public void RegisterSelectionChangeCallback(Action callback)
    {
        m_actionsOnSelectionChange.Add(callback);
    }

    public void UnregisterSelectionChangeCallback(UnityEngine.Object obj)
    {
        m_actionsOnSelectionChange.RemoveAll(toRemove => toRemove.Target == obj);
    }

    /// <summary>
    /// Uses Unity's SendMessage on each non-null shown button; hidden items in the master list
    /// receive nothing.
    /// </summary>
    public void MessageButtons(string message)
    {
        for (int i = 0; i < m_items.Count; i++)
        {
            if (m_items.IsIndexValid(i) && m_items[i] != null)
            {
                m_items[i].SendMessage(message);
            }
        }
    }

    #endregion

    #region private

    #region navigate

    //finds the index of a button in the list of sorted visible/enabled items, or returns -1 if it is not in the list
    private int FindItemIndexFromAllIndex(int indexAll)
    {
        if (!m_itemsAll.IsIndexValid(indexAll))
        {
            return -1;
        }

        var button = m_itemsAll[indexAll];
        return m_items.FindIndex(item => item == button);
    }

    //finds where a master list item belongs in the sorted list of visible/enabled items
    private int GetItemsInsertIndex(int indexAll)
    {
        // Counts master items before indexAll that are shown or null; nulls count because AddItem
        // puts null placeholders into both lists. Example: master [A,B,C,D] and shown [A,D];
        // showing C (indexAll 2) counts A but not B, giving 1 and the list [A,C,D].
        int index = 0;
        for (int i = 0; i < indexAll; i++)
        {
            if (m_itemsAll[i] == null || m_items.Contains(m_itemsAll[i]))
            {
                index++;
            }
        }
        return index;
    }

    /// <summary>
    /// Takes a master-list index and moves at most one step per call, trying rows before columns.
    /// It returns true only when the selection is already on the target, so callers repeat it.
    /// Example: 2 columns, selection 0, target at shown index 3: the first call moves down to 2,
    /// the second moves right to 3, and the third returns true.
    /// </summary>
    public bool NavigateTo(int targetIndex)
    {
        //navigate within the sorted list of items, but use the index of the master list
        targetIndex = FindItemIndexFromAllIndex(targetIndex);
        if (!m_items.IsIndexValid(targetIndex))
        {
            //the item is not valid according to our sorted list, so we are unable to navigate to it
            return false;
        }

        int prevSelectedItem = m_selectedItem;

        int deltaRow = GetRow(targetIndex) - GetSelectedRow();
        int deltaCol = GetColumn(targetIndex) - GetSelectedColumn();

        if (deltaRow > 0)
        {
            if (NextRow())
            {
                ChangeSelectedItem(prevSelectedItem, -Vector2.up);
                return false;
            }
        }
        else if (deltaRow < 0)
        {
            if (PrevRow())
            {
                ChangeSelectedItem(prevSelectedItem, Vector2.up);
                return false;
            }
        }
        else if (deltaCol > 0)
        {
            if (NextColumn())
            {
                ChangeSelectedItem(prevSelectedItem, Vector2.right);
                return false;
            }
        }
        else if (deltaCol < 0)
        {
            if (PrevColumn())
            {
                ChangeSelectedItem(prevSelectedItem, -Vector2.right);
                return false;
            }
        }
        else
        {
            return true;
        }

        // Also reached when a step was needed but no selectable item lay in that direction.
        return false;
    }
    #endregion

    /// <summary>
    /// prevSelectedItem may be out of range, so it is checked. m_selectedItem must already index a
    /// shown button, and the direction is handed to its OnSelect.
    /// </summary>
    void ChangeSelectedItem(int prevSelectedItem, Vector2 direction)
    {
        if (m_items.IsIndexValid(prevSelectedItem))
        {
            m_items[prevSelectedItem].OnDeselect();
        }
        m_items[m_selectedItem].OnSelect(false, direction);

        foreach (Action action in m_actionsOnSelectionChange)
        {
            action();
        }
    }

    /// <summary>
    /// Same as the directional overload, but OnSelect is called with its default arguments.
    /// </summary>
    void ChangeSelectedItem(int prevSelectedItem)
    {
        if (m_items.IsIndexValid(prevSelectedItem))
        {
            m_items[prevSelectedItem].OnDeselect();
        }
        m_items[m_selectedItem].OnSelect();

        foreach (Action action in m_actionsOnSelectionChange)
        {
            action();
        }
    }

    /// <summary>
    /// While the selected button reports actioning, Update ignores all input for this menu.
    /// </summary>
    public bool GetActioning()
    {
        if (GetItemExists(m_selectedItem))
        {
            return m_items[m_selectedItem].GetActioning();
        }
        return false;
    }

    /// <summary>
    /// Uses GetItemExists rather than GetItemCanBeSelected, so a disabled but shown selected button
    /// is still actioned, with no controller attributed.
    /// </summary>
    public bool ActionSelected()
    {
        if (GetItemExists(m_selectedItem))
        {
            m_items[m_selectedItem].OnAction(eController.None);
            return true;
        }
        return false;
    }

    void Start()
    {
        if (!m_initialised)
        {
            Initialise(m_owner);
        }

        // Arrows are created only when scrolling is on (m_rows > 0) and a prefab is set.
        if (m_rows > 0 && m_prefabArrow != null)
        {
            m_arrowUp = (GameObject)GameObject.Instantiate(m_prefabArrow, transform.position + Vector3.up * m_rowSpacing, Quaternion.identity);
            m_arrowUp.transform.parent = this.transform;
            m_arrowUp.SetActive(false);
            // The down arrow is placed m_rows+1 row spacings below the menu origin (rows 4,
            // spacing 10 gives y −50) and flipped by a negative y scale; both arrows start
            // inactive.
            m_arrowDown = (GameObject)GameObject.Instantiate(m_prefabArrow, transform.position + Vector3.up * (-m_rowSpacing * (m_rows + 1)), Quaternion.identity);
            m_arrowDown.transform.localScale = new Vector3(1, -1, 1);
            m_arrowDown.transform.parent = this.transform;
            m_arrowDown.SetActive(false);
        }
    }

    /// <summary>
    /// Minimum seconds between mouse-driven scroll steps.
    /// </summary>
    private static readonly float SCROLL_DELAY = 0.2f;

    /// <summary>
    /// Nothing runs, the scroll timer included, while the menu is inactive, has no valid selection,
    /// or the selected button is actioning.
    /// </summary>
    void Update()
    {
        //selecting stuff from the menu
        if (m_active &&
            GetItemExists(m_selectedItem) &&
            !m_items[m_selectedItem].GetActioning())
        {
            m_timeSinceScroll += Time.deltaTime;

            bool action = false;
            eController actionController = eController.None;
            int prevSelectedItem = m_selectedItem;

            // A menu bound to a player reads only that player's input, and only if the player is
            // human; otherwise action stays false.
            if (SystemPlayers.GetPlayerIdValid(m_playerId))
            {
                if (SystemPlayers.GetPlayer(m_playerId).IsHuman)
                {
                    //human player
                    action = SystemInput.InputDown(eInput.Action, m_playerId) || SystemInput.InputDown(eInput.Start, m_playerId);
                    actionController = SystemPlayers.GetPlayer(m_playerId).ControllerId;
                }
            }
            else
            {
                //any player
                action = SystemInput.InputDown(eInput.Action, out actionController) || SystemInput.InputDown(eInput.Start, out actionController);
            }

            //do scrolling if there are more rows to display
            bool scrollUpOn = false;
            bool scrollDownOn = false;
            bool mouseOverMenu = false;
            bool mouseOnArrowLeftRight = false;

            PlayerData mouser = SystemPlayers.GetPlayerWithController(eController.Mouse);
            // Mouse handling runs when the mouse is active and the menu has no bound player, or
            // when the bound player is the one using the mouse.
            if ((SystemInput.GetMouseActive() && m_playerId < 0) || (mouser != null && mouser.Id == m_playerId))
            {
                //calculate which item the mouse is over

                //which item is closer
                int bestIndex = -1;
                float bestDistSqr = float.MaxValue;
                Rect rectMenu = new Rect(0, 0, 0, 0);

                // Covers the scroll window from the first item of row m_scrollOffset up to and
                // including row m_scrollOffset + m_rows, or every item when m_rows is 0. Example:
                // 2 columns, offset 1, rows 3 gives indices 2 to 9.
                for (int i = m_scrollOffset * m_columns; i < m_items.Count && (m_rows <= 0 || GetRow(i) <= m_scrollOffset + m_rows); i++)
                {
                    MenuButton item = m_items[i];
                    if (item != null)
                    {
                        var hotspot = item.GetHotspot();

                        //init rect to the first item's hotspot
                        if (i == m_scrollOffset * m_columns)
                        {
                            rectMenu = new Rect(hotspot);
                        }

                        //make the overall hotspot big enough to encapsulate all menu items
                        rectMenu = rectMenu.Encapsulate(hotspot);

                        // Among enabled items under the cursor, the one whose centre is nearest,
                        // by squared distance, wins, which settles overlapping hotspots.
                        if (item.GetEnabled() && SystemInput.GetMouseOver(hotspot, m_playerId))
                        {
                            mouseOverMenu = true;
                            float distSqr = (SystemInput.GetMousePos() - (Vector2)item.transform.position).sqrMagnitude;
                            if (distSqr < bestDistSqr)
                            {
                                bestIndex = i;
                                bestDistSqr = distSqr;
                            }
                        }
                    }
                }

                //changing selected item when mouse hovers over another item
                if (bestIndex >= 0 && bestIndex != m_selectedItem)
                {
                    // Hover selection goes through ChangeSelectedItem, so selection-change
                    // callbacks fire just as with keys.
                    m_selectedItem = bestIndex;
                    ChangeSelectedItem(prevSelectedItem);
                }
                if (bestIndex >= 0)
                {
                    // The hovered button receives the cursor position relative to its own
                    // transform.
                    m_items[bestIndex].OnMouseOver(SystemInput.GetMousePos() - (Vector2)m_items[bestIndex].transform.position);
                }

                //make it so that pressing a menu button only works if the mouse is also over the menu
                if (!mouseOverMenu)
                {
                    // If the mouse pressed Action or Start this frame while over no enabled
                    // hotspot, the action is cancelled for this frame.
                    if (SystemInput.InputDown(eInput.Action, eController.Mouse) || SystemInput.InputDown(eInput.Start, eController.Mouse))
                    {
                        //music skip crash
                        action = false;
                    }
                }

                //scrolling handled below
                scrollDownOn = SystemInput.GetMouseOver(new Rect(rectMenu.xMin, rectMenu.yMax, rectMenu.width, 10), m_playerId);
                scrollUpOn = SystemInput.GetMouseOver(new Rect(rectMenu.xMin, rectMenu.yMin - 10, rectMenu.width, 10), m_playerId);

                // Whenever the cursor is anywhere inside the menu rectangle, directional input is
                // skipped below and the mouse-scroll branch is taken.
                mouseOnArrowLeftRight = SystemInput.GetMouseOver(rectMenu, m_playerId);
            }

            // Only one input is handled per frame: action first, then Up, Down, Left, Right in
            // that order.
            if (action)
            {
                //do the publishing or execute something based on an action
                if (GetItemExists(m_selectedItem))
                {
                    m_items[m_selectedItem].OnAction(actionController);
                }
            }
            else if (mouseOnArrowLeftRight)
            {
                //skip the left right
            }
            else if (SystemInput.InputDown(eInput.Up, m_playerId))
            {
                // Each step reports whether the selection moved, and only then is the change
                // animated and announced.
                if (PrevRow())
                {
                    ChangeSelectedItem(prevSelectedItem, Vector2.up);
                }
            }
            else if (SystemInput.InputDown(eInput.Down, m_playerId))
            {
                if (NextRow())
                {

                    ChangeSelectedItem(prevSelectedItem, -Vector2.up);
                }
            }
            else if (SystemInput.InputDown(eInput.Left, m_playerId))
            {
                if (PrevColumn())
                {
                    ChangeSelectedItem(prevSelectedItem, -Vector2.right);
                }
            }
            else if (SystemInput.InputDown(eInput.Right, m_playerId))
            {
                if (NextColumn())
                {
                    ChangeSelectedItem(prevSelectedItem, Vector2.right);
                }
            }

            // Scrolling applies only when a window size is set and the items overflow it: with 1
            // column, m_rows 4 and 6 items, GetRow(6) = 6 > 4.
            if (m_rows > 0 && GetRow(m_items.Count) > m_rows)
            {
                //scroll up and down
                //using mouse to scroll
                if (mouseOnArrowLeftRight || scrollDownOn || scrollUpOn)
                {
                    // The timer accumulates every active frame and is reset by each mouse scroll
                    // step.
                    if (m_timeSinceScroll > SCROLL_DELAY)
                    {
                        prevSelectedItem = m_selectedItem;
                        m_timeSinceScroll = 0.0f;
                        // Scrolling toward the top also moves the selection up a row, with an
                        // instant OnSelect.
                        if (scrollDownOn && m_scrollOffset > 0)
                        {
                            m_scrollOffset--;
                            if (PrevRow())
                            {
                                m_items[prevSelectedItem].OnDeselect();
                                m_items[m_selectedItem].OnSelect(instant: true);
                            }
                        }
                        // Scrolling toward the bottom stops once the window's last row reaches the
                        // last item's row.
                        if (scrollUpOn && m_scrollOffset + m_rows < GetRow(m_items.Count - 1))
                        {
                            m_scrollOffset++;
                            if (NextRow())
                            {
                                m_items[prevSelectedItem].OnDeselect();
                                m_items[m_selectedItem].OnSelect(instant: true);
                            }
                        }
                    }
                }
                //using human player / keyboard to scroll, e.g. if the cursor is offscreen below
                else
                {
                    // Keyboard scrolling keeps one row of margin around the selection. Example:
                    // rows 4, offset 2 and selected row 2 gives 1 < 2, so the offset becomes 1 and
                    // then stops.
                    while ((GetSelectedRow() - 1 < m_scrollOffset) && m_scrollOffset > 0)
                    {
                        m_scrollOffset--;
                    }
                    // Example: rows 4, offset 0, selected row 5: 6 > 4 makes the offset 1, 6 > 5
                    // makes it 2, then the loop stops, also bounded by the last row.
                    while ((GetSelectedRow() + 1 > m_rows + m_scrollOffset) && m_scrollOffset + m_rows < GetRow(m_items.Count - 1))
                    {
                        m_scrollOffset++;
                    }
                }

                UpdateItemPositions();
            }

            UpdateIndicatorPos();
        }
    }

    void UpdateItemPositions()
    {
    }

    /// <summary>
    /// The indicator is created on first use, then reparented to the selected button on every call
    /// so it follows it, with its scale reset after reparenting.
    /// </summary>
    void UpdateIndicatorPos()
    {
        if (m_prefabIndicator != null && GetItemExists(m_selectedItem))
        {
            Vector3 newPos = m_items[m_selectedItem].transform.position;
            if (m_indicator == null)
            {
                m_indicator = (GameObject)GameObject.Instantiate(m_prefabIndicator, newPos, Quaternion.identity);
            }
            else
            {
                m_indicator.transform.position = newPos;
            }
            m_indicator.transform.parent = m_items[m_selectedItem].transform;
            m_indicator.transform.localScale = Vector3.one;
        }
    }

    #region indices

    /// <summary>
    /// Row and column come from the linear shown index: with 3 columns, item 7 is row 2, column 1.
    /// m_columns must be non-zero, and with the selection at -1 C# gives row 0, column -1.
    /// </summary>
    public int GetSelectedRow() { return m_selectedItem / m_columns; }
    public int GetSelectedColumn() { return m_selectedItem % m_columns; }
    public int GetRow(int item) { return item / m_columns; }
    public int GetColumn(int item) { return item % m_columns; }

    #endregion

    #region navigation

    /// <summary>
    /// Steps down one row at a time in the same column, skipping items that cannot be selected.
    /// </summary>
    private bool NextRow()
    {
        int index = m_selectedItem;
        while (index + m_columns < m_items.Count)
        {
            index += m_columns;
            if (GetItemCanBeSelected(index))
            {
                m_selectedItem = index;
                return true;
            }
        }

        // if in bottom row, try to move left to the final item
        if (m_columns > 1 && GetSelectedRow() < GetRow(m_items.Count - 1))
        {
            for (int i = m_items.Count - 1; i >= 0 && i > m_selectedItem; --i)
            {
                if (GetItemCanBeSelected(i))
                {
                    m_selectedItem = i;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Steps up one row at a time in the same column, skipping items that cannot be selected.
    /// </summary>
    private bool PrevRow()
    {
        int index = m_selectedItem;
        while (index - m_columns >= 0)
        {
            index -= m_columns;
            if (GetItemCanBeSelected(index))
            {
                m_selectedItem = index;
                return true;
            }
        }

        // if in top row, try to move right to the end of the top row
        if (m_columns > 1 && GetSelectedRow() > 0)
        {
            for (int i = m_selectedItem - GetColumn(m_selectedItem) - 1; i >= 0; --i)
            {
                if (GetItemCanBeSelected(i))
                {
                    m_selectedItem = i;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Moves right within the current row only, with no wrap to the next row.
    /// </summary>
    private bool NextColumn()
    {
        int index = m_selectedItem;
        while (index + 1 < m_items.Count && (GetColumn(index) < m_columns - 1))
        {
            index += 1;
            if (GetItemCanBeSelected(index))
            {
                m_selectedItem = index;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves left within the current row only, with no wrap to the previous row.
    /// </summary>
    private bool PrevColumn()
    {
        int index = m_selectedItem;
        while (index > 0 && (GetColumn(index) > 0))
        {
            index -= 1;
            if (GetItemCanBeSelected(index))
            {
                m_selectedItem = index;
                return true;
            }
        }
        return false;
    }
    #endregion

    #endregion

    #region private variables

    /// <summary>
    /// Handed to every button's Initialise; it can be set in the inspector, by SetOwner, or by
    /// Initialise.
    /// </summary>
    [SerializeField]
    private GameObject m_owner;

    //if zero, scrolling is disabled and m_rows is ignored
    [SerializeField]
    private int m_rows;

    /// <summary>
    /// Used unscaled for the height estimate and arrow placement, and scaled by world scale when
    /// spawning buttons.
    /// </summary>
    [SerializeField]
    private float m_rowSpacing = 10;

    /// <summary>
    /// Divisor for all row and column math, so it must be at least 1.
    /// </summary>
    [SerializeField]
    private int m_columns = 1;

    [SerializeField]
    private float m_columnSpacing = 10;

    [SerializeField]
    private MenuButton m_prefabDefaultButton;

    [SerializeField]
    private GameObject m_prefabArrow;

    [SerializeField]
    private GameObject m_prefabIndicator;

    //serialise so we can restore after a disable
    [SerializeField]
    private List<MenuButton> m_buttonInstances = new List<MenuButton>();

    /// <summary>
    /// When set, disabled items are removed from m_items and deactivated instead of being skipped
    /// in place.
    /// </summary>
    [SerializeField]
    private bool m_hideDisabledItems;

    //so the menu controller can disable the pressing of select and navigating through the menu
    private bool m_active = true;

    //the list of items sorted to display only the enabled, visible ones in the menu
    private List<MenuButton> m_items = new List<MenuButton>();

    //master list with all the items in the menu regardless of their visibility
    private List<MenuButton> m_itemsAll = new List<MenuButton>();

    /// <summary>
    /// Set by Initialise; Start checks it so that Initialise runs only once.
    /// </summary>
    private bool m_initialised;

    /// <summary>
    /// An index into m_items, with -1 meaning nothing is selected.
    /// </summary>
    private int m_selectedItem = -1;
    /// <summary>
    /// The shown row at the top of the scroll window.
    /// </summary>
    private int m_scrollOffset = 0;

    //player that can use this menu
    private int m_playerId = -1;

    private GameObject m_arrowUp;
    private GameObject m_arrowDown;
    private GameObject m_indicator;

    private List<Action> m_actionsOnInitialise = new List<Action>();
    private List<Action> m_actionsOnSelectionChange = new List<Action>();

    /// <summary>
    /// Seconds since the last mouse scroll step, compared against SCROLL_DELAY.
    /// </summary>
    private float m_timeSinceScroll = 0.0f;

    #endregion
}
