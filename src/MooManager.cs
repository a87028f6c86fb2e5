/*
 * Singleton that owns the scene's menus. Awake collects the MooMenu on each direct child into
 * menuList, and menuStack orders the shown menus, with its last element as the current menu.
 * Showing a menu by name uses a case-insensitive lookup, records the menu's opener, hides the
 * current menu if the new one hides others, moves it to the top of the stack and pops it up.
 * hideMenu removes a menu from the stack and pops it down. Static properties report whether a menu
 * is showing, whether a non-overlay menu is active and whether any menu asks to hide the HUD.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MooManager : MonoBehaviour
{
	/// <summary>
	/// Returns the top of menuStack, or null when the stack is empty.
	/// </summary>
	public MooMenu currentMenu
	{
		get
		{
			if (this.menuStack != null && this.menuStack.Count > 0)
			{
				return this.menuStack[this.menuStack.Count - 1];
			}
			return null;
		}
	}

	public static bool showingMenu
	{
		get
		{
			bool result;
			if (MooManager.self == null)
			{
				result = false;
			}
			else if (MooManager.self.currentMenu == null)
			{
				result = false;
			}
			else if (MooManager.self.currentMenu.state == MooMenu.stateType.state_down)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
	}

	public static bool hideHUD
	{
		get
		{
			if (MooManager.self == null)
			{
				return false;
			}
			// HUD hiding is checked across every known menu, not only the stacked ones.
			for (int i = 0; i < MooManager.self.menuList.Count; i++)
			{
				if (!(MooManager.self.menuList[i] == null))
				{
					if (MooManager.self.menuList[i].hideHUD)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public List<MooMenu> menuStack = new List<MooMenu>();

	public List<MooMenu> menuList;

	public static MooManager self;

	private void Awake()
	{
		MooManager.self = this;
		// Only direct children are scanned, and Awake appends to menuList without creating it.
		foreach (Transform child in base.transform)
		{
			MooMenu menu = child.GetComponent<MooMenu>();
			if (menu != null)
			{
				this.menuList.Add(menu);
			}
		}
	}

	private void Update()
	{
	}

	public void messageBoxOK(string inTitle, string inBody, Moo_MessageBox.okFunction inOKFunction, string oktext, string optionalOK = "empty")
	{
		Moo_MessageBox messageBox = this.getMenu("moo_messagebox") as Moo_MessageBox;
		messageBox.prepareOKBox(inTitle, inBody, inOKFunction, oktext, optionalOK);
		this.showMenu("moo_messagebox", false, string.Empty);
	}

	public void messageBoxYesNo(string inTitle, string inBody, Moo_MessageBox.okFunction inNoFunction, string noText, Moo_MessageBox.okFunction inYesFunction, string yesText, string optionalNo = "empty", string optionalYes = "empty")
	{
		Moo_MessageBox messageBox = this.getMenu("moo_messagebox") as Moo_MessageBox;
		messageBox.prepareYesNoBox(inTitle, inBody, inNoFunction, noText, inYesFunction, yesText, optionalNo, optionalYes);
		this.showMenu("moo_messagebox", false, string.Empty);
	}

	public static void show(string menuName)
	{
		if (MooManager.self != null)
		{
			MooManager.self.showMenu(menuName, false, string.Empty);
		}
		else
		{
			UnityEngine.Debug.Log("MooManager not loaded yet...");
		}
	}

	public static bool activeMenus
	{
		get
		{
			if (MooManager.self == null)
			{
				return false;
			}
			// True if any stacked non-overlay menu is popping up or is up; stacked overlays alone
			// give false.
			foreach (MooMenu mooMenu in MooManager.self.menuStack)
			{
				if (!(mooMenu == null))
				{
					if (mooMenu.state == MooMenu.stateType.popping_up || mooMenu.state == MooMenu.stateType.state_up)
					{
						if (!mooMenu.isOverlay)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}

	public string getCurrentMenuName()
	{
		string result;
		if (this.currentMenu != null)
		{
			result = this.currentMenu.name.ToLower();
		}
		else
		{
			result = string.Empty;
		}
		return result;
	}

	/// <summary>
	/// Matching ignores case. When several menus match, the match is logged and the last one in
	/// menuList wins.
	/// </summary>
	public MooMenu getMenu(string menuName)
	{
		MooMenu found = null;
		foreach (MooMenu menu in this.menuList)
		{
			if (menu != null)
			{
				if (menu.name.ToLower() == menuName.ToLower())
				{
					if (found != null)
					{
						UnityEngine.Debug.Log("getMenu multiple matches: " + menu.name);
					}
					found = menu;
				}
			}
		}
		if (found == null)
		{
			UnityEngine.Debug.Log("No such menu: " + menuName);
		}
		return found;
	}

	public bool gotLastMenu
	{
		get
		{
			return this.currentMenu != null && !(this.currentMenu.lastOpenedBy == null);
		}
	}

	public void showLastMenu()
	{
		// Falls back to moo_intro when there is no current menu or its recorded opener is empty.
		if (this.currentMenu != null && this.currentMenu.lastOpenedBy != string.Empty)
		{
			// Passing true leaves the reopened menu's own lastOpenedBy unchanged.
			this.showMenu(this.currentMenu.lastOpenedBy, true, string.Empty);
		}
		else
		{
			UnityEngine.Debug.LogError("overriding to intro menu");
			MooManager.show("moo_intro");
		}
	}

	public void showMenu(string menuName, bool isReturningFromBackButton = false, string overridePrevious = "")
	{
		string previousMenu = string.Empty;
		if (this.currentMenu != null)
		{
			previousMenu = this.currentMenu.name;
		}
		// A non-empty overridePrevious replaces the current menu's name as the recorded opener.
		if (overridePrevious != string.Empty)
		{
			previousMenu = overridePrevious;
		}
		MooMenu menu = this.getMenu(menuName);
		if (menu != null)
		{
			this.showMenu(menu, isReturningFromBackButton, previousMenu);
		}
		else
		{
			UnityEngine.Debug.Log("No such menu: " + menuName);
		}
	}

	private void showMenu(MooMenu inMenu, bool isReturningFromBackButton = false, string inPreviousMenu = "")
	{
		if (inMenu != null)
		{
			if (this.currentMenu != inMenu && inMenu.hideOthers)
			{
				this.hideMenu(this.currentMenu);
			}
			// Removing an existing entry first keeps one entry per menu, which is then re-added at
			// the top.
			if (this.menuStack.Contains(inMenu))
			{
				this.hideMenu(inMenu);
			}
			this.menuStack.Add(inMenu);
			if (!isReturningFromBackButton)
			{
				if (inPreviousMenu != null)
				{
					inMenu.lastOpenedBy = inPreviousMenu;
				}
			}
			inMenu.set_popped_by_manager();
			// An already active menu is popped down before popUp, so showing it again restarts its
			// pop-up.
			if (inMenu.gameObject.activeSelf)
			{
				UnityEngine.Debug.Log("toggling menu off... " + inMenu);
				inMenu.popDown(true);
			}
			inMenu.popUp();
		}
		else
		{
			UnityEngine.Debug.Log("showMenu() - null menu");
		}
	}

	public static void hideEverythign()
	{
		MooManager.clearEverything();
	}

	public static void hideAllMenus()
	{
		MooManager.clearEverything();
	}

	public static void clearEverything()
	{
		if (MooManager.self != null)
		{
			// Each menu in menuList is taken off the stack and popped down.
			foreach (MooMenu menu in MooManager.self.menuList)
			{
				MooManager.self.hideMenu(menu);
			}
		}
	}

	public void hideMenu(MooMenu inMenu)
	{
		if (inMenu != null)
		{
			if (this.menuStack.Contains(inMenu))
			{
				this.menuStack.Remove(inMenu);
			}
			// popDown runs even when the menu was not on the stack.
			inMenu.popDown(true);
		}
	}

	public static void menu_did_close(MooMenu inMenu)
	{
	}
}
