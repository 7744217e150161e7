/*
 * Wraps a popup list and gives each item a paid flag and a numeric identifier. It rebuilds the
 * popup's text entries from those items and persists the selected index under the list's name.
 */
using System;
using System.Collections.Generic;

public class PlayerFunPopupList 
{
	struct ListItem
	{
		public string itemText;
		public bool paidOnly;
		public int identifier;
	};
	private UIPopupList popuplist;
	private List<ListItem> items;
	private string listName;
	public int DefaultSelectedItem;
	int selectedItemListID;
	
	public PlayerFunPopupList(string name, UIPopupList list)
	{
		listName = name;
		popuplist = list;
		items = new List<ListItem>();
		popuplist.onSelectionChange += OnSelectionChangeString;
	}
	/// <summary>
	/// Returns the text unchanged, so paid items show the same label in either mode.
	/// </summary>
	private static string ToBuyPaidVersionString(string s)
	{
		return s;
	}
	
	public void RegenerateList(bool goldmode)
	{
		popuplist.items.Clear();
		for(int i = 0; i  < items.Count; i++)
		{
			ListItem t = items[i];
			
			string text = t.itemText;
			if(t.paidOnly && !goldmode)
			{
				text = ToBuyPaidVersionString(text);
			}
			popuplist.items.Add(text);
		}
		// An out-of-range saved index resets to the first item; e.g. a saved 7 with five items
		// selects item 0.
		selectedItemListID = TwoPlayerFunSettings.LoadPlayerFunPopupValue(listName,  DefaultSelectedItem);
		if(selectedItemListID >= popuplist.items.Count)
		{
			selectedItemListID = 0;
		}
		popuplist.selection = popuplist.items[selectedItemListID];
	}
	public void AddElement(string itemtext, bool paidOnly,int identifier)
	{
		ListItem i = new ListItem();
		i.paidOnly   = paidOnly;
		i.itemText   = itemtext;
		i.identifier = identifier;
		items.Add(i);
	}
	public void OnSelectionChangeString(string item)
	{	
		// Finds the index of the first entry with this text, so identical texts resolve to the
		// earliest one. That index also addresses items, because RegenerateList adds one text per
		// item in the same order.
		selectedItemListID = popuplist.items.FindIndex(x => x == item);
		TwoPlayerFunSettings.SavePlayerFunPopupValue(listName, selectedItemListID);
	}
	public int GetSelectedIdentifier()
	{
		return items[selectedItemListID].identifier;
	}
	public bool IsSelectedPaidOnly()
	{
		return items[selectedItemListID].paidOnly;
	}

	public delegate void OnSelectionChange(int identifier);

}
