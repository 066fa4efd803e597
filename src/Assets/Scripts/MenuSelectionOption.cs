/*
 * Backs a menu setting that cycles through values shown in one Text. MenuSelectionOption holds an
 * ordered list of MenuSelectionItem entries and a selected index, and UpdateItem writes the chosen
 * label into the Text. Each item pairs a language word with optional custom data and looks up its
 * translated label lazily, on first use. Next and Previous wrap around the list, and a focused
 * entry is drawn inside angle brackets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuSelectionItem
{
    PoolPanicLanguage.Words word;
    string str;
    object data;

    public MenuSelectionItem(PoolPanicLanguage.Words words, System.Object customData = null)
    {
        word = words;
        data = customData;
    }

    public string GetString()
    {
        // The label is looked up on the first call and cached, so later calls return the same
        // string.
        if (str == null)
            str = PoolPanicLanguage.GetText(word, true);
        return str;
    }

    public object GetCustomData()
    {
        return data;
    }
}

public class MenuSelectionOption
{
    private Text text;
    /// <summary>
    /// Starts at 0 and is kept in range by SetCurrent, Next and Previous; adding items does not
    /// change it.
    /// </summary>
    private  int selectedIndex;
    private List<MenuSelectionItem> menuItems = new List<MenuSelectionItem>();

    public MenuSelectionOption(Text textLink)
    {
        text = textLink;
    }
    
    public void AddItem(PoolPanicLanguage.Words word, object customData = null)
    {
       
        menuItems.Add(new MenuSelectionItem(word, customData));
    }

    public int GetCount()
    {
        return menuItems.Count;
    }

    public string GetString(bool selected)
    {
        if (menuItems.Count > 0)
        {
            if (selected)
                return "< " + menuItems[selectedIndex].GetString() + " >";
            else
                return menuItems[selectedIndex].GetString() ;
        }
        return string.Empty;
    }
    public string GetStringIndex(int index, bool selected)
    {
        if (menuItems.Count > 0)
        {
            // Unlike GetString, this reads any index, and an out-of-range index gives an empty
            // string instead of throwing.
            if (index < 0 || index >= menuItems.Count)
                return string.Empty;
            if (selected)
                return "< " + menuItems[index].GetString() + " >";
            else
                return menuItems[index].GetString();
        }
        return string.Empty;
    }

    public object GetCustomData()
    {
        if (menuItems.Count > 0)
        {
            return menuItems[selectedIndex].GetCustomData();
        }
        return null;
    }

    public object GetCustomDataIndex(int index)
    {
        if (menuItems.Count == 0 || index < 0 || index >= menuItems.Count)
            return null;
        return menuItems[index].GetCustomData();
    }


    public void UpdateItem(bool selected)
    {
        if (menuItems.Count > 0)
        {
            text.text = GetString(selected);
        }
    }

    public void SetCurrent(int index)
    {
        // Clamps rather than wraps: -2 becomes 0, and 7 with 3 items becomes 2; with no items, any
        // index ends up as -1.
        if (index < 0)
            index = 0;
        if (index >= menuItems.Count)
            index = menuItems.Count - 1;
        selectedIndex = index;
    }

    public int GetCurrent()
    {
        return selectedIndex;
    }
    public void Next()
    {
        if (menuItems.Count > 0)
        {
            // With 3 items, index 2 wraps to 0.
            selectedIndex = (selectedIndex + 1) % menuItems.Count;
        }
    }

    public void Previous()
    {
        if (menuItems.Count > 0)
        {
            // Wraps the other way: with 3 items, index 0 becomes 2.
            selectedIndex--;
            if (selectedIndex < 0)
                selectedIndex += menuItems.Count;
        }
    }

}
