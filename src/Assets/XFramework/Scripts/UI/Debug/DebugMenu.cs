/*
 * Builds an on-screen debug menu drawn with Unity's immediate-mode GUI, as a tree of
 * DebugMenuItemSubmenu nodes whose leaf rows read and change values through delegates the caller
 * supplies. DebugMenu keeps the root and the submenu now on screen, and forwards every navigation
 * call to that submenu. It passes itself along so that nested submenus and back buttons can move
 * it down or up the tree. NextSelection and PrevSelection move the cursor inside one submenu.
 * IncSelection and DecSelection either enter the selected submenu or let the selected leaf change
 * its value. All drawing goes through the static DrawString and DrawRect helpers, so DrawMenu must
 * be called during an OnGUI pass.
 */
using System;
using UnityEngine;

namespace Rugs.XNet.Unity.UI
{
    /// <summary>
    /// Cycles a value the caller owns. The getter supplies the text for the value column, and the
    /// setter is told only the direction: true on increment, false on decrement. largeStep is
    /// ignored.
    /// </summary>
    public class DebugMenuItemOption : DebugMenuItem
    {
        /// <summary>
        /// Both delegates must be assigned before the row is drawn or changed, because Draw and the
        /// selection methods invoke them without checks.
        /// </summary>
        public GetValue getter;
        public SetValue setter;

        public delegate string GetValue();
        public delegate void SetValue(bool inc);

        public DebugMenuItemOption(DebugMenuItemSubmenu parent = null) : base(parent)
        {

        }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            // The name goes in the left half and is wrapped in angle brackets while selected; the
            // value column starts at the horizontal midpoint x + w / 2.
            DebugMenu.DrawString(new Rect(x, y, w, h), selected ? "< " + name + " >" : name, color);
            DebugMenu.DrawString(new Rect(x + w / 2, y, w, h), getter().ToString(), color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter(true);
        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter(false);
        }
    }

    /// <summary>
    /// Steps an integer held elsewhere by reading it through the getter and writing back the sum,
    /// with no clamping. For example, value 10 with largeStep gives setter(15), and a small
    /// decrement gives setter(9).
    /// </summary>
    public class DebugMenuItemInt : DebugMenuItem
    {
        public GetValue getter;
        public SetValue setter;

        /// <summary>
        /// Step sizes used by IncSelection and DecSelection; each instance can set its own.
        /// </summary>
        public int incSmall = 1;
        public int incLarge = 5;

        public delegate int GetValue();
        public delegate void SetValue(int i);
        
        public DebugMenuItemInt(DebugMenuItemSubmenu parent = null) : base(parent)
        {

        }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), selected ? "< " + name + " >" : name, color);
            DebugMenu.DrawString(new Rect(x + w / 2, y, w, h), getter().ToString(), color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter( getter() + (largeStep ? incLarge : incSmall) );
        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter( getter() - (largeStep ? incLarge : incSmall) );
        }
    }

    /// <summary>
    /// Uses the same read, add, write-back scheme as DebugMenuItemInt, but with float steps of 0.1
    /// and 1 by default.
    /// </summary>
    public class DebugMenuItemFloat : DebugMenuItem
    {
        public GetValue getter;
        public SetValue setter;

        public float incSmall = 0.1f;
        public float incLarge = 1f;

        public delegate float GetValue();
        public delegate void SetValue(float f);
        
        public DebugMenuItemFloat(DebugMenuItemSubmenu parent = null) : base(parent)
        {

        }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), selected ? "< " + name + " >" : name, color);
            DebugMenu.DrawString(new Rect(x + w/2, y, w, h), getter().ToString(), color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter(getter() + (largeStep ? incLarge : incSmall));
        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter(getter() - (largeStep ? incLarge : incSmall));
        }
    }

    /// <summary>
    /// Action row with no value column: either direction invokes toggleFunc once, so the delegate
    /// itself must flip whatever state it controls.
    /// </summary>
    public class DebugMenuItemToggle : DebugMenuItem
    {
        public Toggle toggleFunc;

        public delegate void Toggle();

        /// <summary>
        /// Calls the base with null and registers with the parent here instead, which gives the
        /// same single AddMenuItem call.
        /// </summary>
        public DebugMenuItemToggle(DebugMenuItemSubmenu parent = null) : base(null)
        {
            if (parent != null)
                parent.AddMenuItem(this);
        }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), selected ? "< " + name + " >" : name, color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            toggleFunc();
        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            toggleFunc();
        }
    }
    
    /// <summary>
    /// Either direction flips the value by writing back the negation of the getter's result; the
    /// value column shows True or False.
    /// </summary>
    public class DebugMenuItemBool : DebugMenuItem
    {
        public GetValue getter;
        public SetValue setter;

        public delegate bool GetValue();
        public delegate void SetValue(bool b);

        public DebugMenuItemBool(DebugMenuItemSubmenu parent = null) : base(parent)
        {

        }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), selected ? "< " + name + " >" : name, color);
            DebugMenu.DrawString(new Rect(x + w / 2, y, w, h), getter() ? "True" : "False", color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter(!getter());
        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            setter(!getter());
        }
    }

    /// <summary>
    /// Read-only row: the getter's text is shown, and both selection methods do nothing.
    /// </summary>
    public class DebugMenuItemString : DebugMenuItem
    {
        public GetValue getter;

        public delegate string GetValue();

        public DebugMenuItemString(DebugMenuItemSubmenu parent = null) : base(parent) { }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), selected ? "< " + name + " >" : name, color);
            DebugMenu.DrawString(new Rect(x + w / 2, y, w, h), getter(), color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {

        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {

        }
    }

    /// <summary>
    /// Divider with no action; it can still be selected, because NextSelection and PrevSelection do
    /// not skip any row.
    /// </summary>
    public class DebugMenuItemSeparator : DebugMenuItem
    {
        public DebugMenuItemSeparator(DebugMenuItemSubmenu parent = null) : base(parent) { }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), selected ? sepStringSelect : sepString, color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {

        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {

        }

        private static string sepString = "------------------------";
        private static string sepStringSelect = "< ------------------------ >";
    }

    /// <summary>
    /// Added as the first row of each non-root submenu. Both directions move the DebugMenu up one
    /// level, so this row depends on the debugMenu argument that DebugMenu.IncSelection and
    /// DecSelection pass in.
    /// </summary>
    public class DebugMenuItemBackButton : DebugMenuItem
    {
        public DebugMenuItemBackButton() : base(null)
        {
            name = "<-- BACK";
        }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), "[" + name + "]", color);
        }

        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            debugMenu.GoBackUpMenu();
        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            debugMenu.GoBackUpMenu();
        }
    }

    /// <summary>
    /// Node of the menu tree. It owns an ordered row list and a cursor, draws itself as a bracketed
    /// row inside its parent, and draws its own rows through DrawMenu when it is the current menu.
    /// </summary>
    public class DebugMenuItemSubmenu : DebugMenuItem
    {
        public DebugMenuItemSubmenu parentMenu;
        public Color bgCol = new Color(0, 0, 0, 0.2f);
        public Color strCol = new Color(1, 1, 1, 1);

        /// <summary>
        /// Index into menuItemList of the highlighted row; it is 0 while the list is empty.
        /// </summary>
        private int selected;
        private System.Collections.Generic.List<DebugMenuItem> menuItemList = new System.Collections.Generic.List<DebugMenuItem>();

        /// <summary>
        /// A non-null parent gives this menu a back button as its first row and appends this menu
        /// to the parent's list. The root, with parent null, gets neither.
        /// </summary>
        public DebugMenuItemSubmenu(string submenuName, DebugMenuItemSubmenu parent) : base(null)
        {
            name = submenuName;
            parentMenu = parent;

            if (parentMenu != null)
            {
                DebugMenuItemBackButton backButton = new DebugMenuItemBackButton();
                AddMenuItem(backButton);

                parent.AddMenuItem(this);
            }
        }

        public System.Collections.Generic.List<DebugMenuItem> GetMenuItemList()
        {
            return menuItemList;
        }

        /// <summary>
        /// Throws on an empty list, since selected is then 0 and List indexing checks bounds.
        /// </summary>
        public DebugMenuItem GetSelectedMenuItem()
        {
            return menuItemList[selected];
        }

        public override void Draw(float x, float y, float w, float h, Color color, bool selected)
        {
            DebugMenu.DrawString(new Rect(x, y, w, h), "["+name+"]", color);
        }

        /// <summary>
        /// Sizes a translucent panel and prints the header passed in as name. It then draws as many
        /// rows as fit, scrolling so that the selected row stays visible.
        /// </summary>
        public void DrawMenu(string name, float x, float y, float w, float h)
        {
            float gap = 15;
            float lastX = x;
            // The panel height is capped by the screen and by the rows needed. For example, 10
            // rows at a 15 pixel gap need 10 * 15 + 55 = 205.
            float height = Math.Min(x + h, Screen.height - 50 - x - gap);
            height = Math.Min(height, menuItemList.Count * gap + 50 + 5);
            DebugMenu.DrawRect(new Rect(x, y, w, height), bgCol);
            DebugMenu.DrawString(new Rect(x + 5, y + 5, w, h), name, strCol);

            // Rows are inset 30 pixels to the right and 20 down, below the header.
            x += 30;
            y += 20;
            w -= 40;
            h -= 30;

            // Number of rows that fit below the header: a 205 pixel panel gives (205 - 20) / 15,
            // which truncates to 12.
            int displayCount = (int)((height - 20) / gap);
            int start = 0;

            // Scrolls just far enough that the selected row becomes the last visible one. With 12
            // rows and selected 15, rows 4 through 15 are drawn.
            if (selected >= displayCount)
            {
                start = selected - displayCount + 1;
            }

            for (int i = start; i < menuItemList.Count; i++)
            {
                // Rows past the visible window are passed over, not drawn.
                if (i - start >= displayCount)
                    continue;

                menuItemList[i].Draw(x, y, w, h, (i == selected) ? Color.red : Color.white, this.selected == i);
                y += gap;
            }
        }

        /// <summary>
        /// When the selected row is a submenu, either direction enters it by making it the
        /// DebugMenu's current menu; this step needs a non-null debugMenu. Any other row handles
        /// the step itself. An empty list does nothing.
        /// </summary>
        public override void IncSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            if (menuItemList.Count > 0)
            {
                if (menuItemList[selected] as DebugMenuItemSubmenu != null)
                {
                    debugMenu.SetCurrentMenu(menuItemList[selected] as DebugMenuItemSubmenu);
                }
                else
                {
                    menuItemList[selected].IncSelection(largeStep, debugMenu);
                }
                
            }
        }

        public override void DecSelection(bool largeStep, DebugMenu debugMenu = null)
        {
            if (menuItemList.Count > 0)
            {
                if (menuItemList[selected] as DebugMenuItemSubmenu != null)
                {
                    debugMenu.SetCurrentMenu(menuItemList[selected] as DebugMenuItemSubmenu);
                }
                else
                {
                    menuItemList[selected].DecSelection(largeStep, debugMenu);
                }
            }
        }

        /// <summary>
        /// Wraps to the first row after the last; on an empty list it stays at 0.
        /// </summary>
        public void NextSelection()
        {
            selected++;

            if (selected >= menuItemList.Count)
                selected = 0;
        }

        /// <summary>
        /// Wraps to the last row, or to 0 when the list is empty.
        /// </summary>
        public void PrevSelection()
        {
            selected--;

            if (selected < 0)
                selected = Math.Max(menuItemList.Count - 1, 0);
        }

        /// <summary>
        /// Returns the new row's index, or int.MaxValue when the list already contains that item,
        /// so an item appears at most once in one submenu.
        /// </summary>
        public int AddMenuItem(DebugMenuItem item)
        {
            if (!menuItemList.Contains(item))
            {
                menuItemList.Add(item);
                return menuItemList.Count - 1; // return the index
            }

            return int.MaxValue;
        }

        /// <summary>
        /// A non-root submenu is left holding only a fresh back button, so it can still be exited
        /// after clearing.
        /// </summary>
        public void Clear()
        {
            // clear the list
            menuItemList.Clear();
            selected = 0;

            //create back button
            if(parentMenu != null)
            {
                DebugMenuItemBackButton backButton = new DebugMenuItemBackButton();
                AddMenuItem(backButton);
            }
        }

        /// <summary>
        /// Removing a row at or before the cursor moves the cursor back by one. It then keeps
        /// pointing at the same item, or at the row before a removed selected row; for example,
        /// selected 3 with row 1 removed becomes 2. An out-of-range index throws from
        /// List.RemoveAt.
        /// </summary>
        public void RemoveMenuItem(int index)
        {
            menuItemList.RemoveAt(index);
            if (index <= selected && selected > 0)
                selected--;
        }

        /// <summary>
        /// Applies the same cursor adjustment as the index overload, before the removal; an item
        /// that is not in the list is ignored.
        /// </summary>
        public void RemoveMenuItem(DebugMenuItem item)
        {
            int index = menuItemList.IndexOf(item);
            if (index > -1) // if the item exists in list remove it
            {   // move down first
                if(index <= selected && selected > 0)
                    selected--;

                menuItemList.RemoveAt(index);
            }
        }
        
        /// <summary>
        /// First returns the shared DebugMenu to the root, so that it no longer shows this submenu
        /// or anything below it. It then empties this menu and detaches it from its parent. Needs
        /// XNetSetupController to have an instance with a debug menu.
        /// </summary>
        public void RemoveMe()
        {
            XNetSetupController.GetInstance().GetDebugMenu().GoBackUpMenuToTop();
            Clear();
            if (parentMenu != null)
            {
                parentMenu.RemoveMenuItem(this);
            }
        }
    }

    /// <summary>
    /// Base for every row. Subclasses decide how the row is drawn and what the two step actions do;
    /// only rows that navigate use debugMenu.
    /// </summary>
    public abstract class DebugMenuItem
    {
        public string name;

        public abstract void Draw(float x, float y, float w, float h, Color color, bool selected);
        public abstract void IncSelection(bool largeStep, DebugMenu debugMenu = null);
        public abstract void DecSelection(bool largeStep, DebugMenu debugMenu = null);
        
        /// <summary>
        /// A non-null parent gets this item appended, so construction order sets display order.
        /// </summary>
        public DebugMenuItem(DebugMenuItemSubmenu parent = null)
        {
            if (parent != null)
                parent.AddMenuItem(this);
        }
    }

    public class DebugMenu
    {
        /// <summary>
        /// The root has no parent, so it gets no back button, and GoBackUpMenu stops there.
        /// </summary>
        private DebugMenuItemSubmenu rootMenu = new DebugMenuItemSubmenu("root", null);
        private DebugMenuItemSubmenu currentMenu;

        public DebugMenu()
        {
            currentMenu = rootMenu;
        }

        public DebugMenuItemSubmenu GetRootMenu()
        {
            return rootMenu;
        }

        public void GoBackUpMenu()
        {
            if (currentMenu.parentMenu != null)
                currentMenu = currentMenu.parentMenu;
        }

        public void GoBackUpMenuToTop()
        {
            while (currentMenu.parentMenu != null)
                currentMenu = currentMenu.parentMenu;
        }
        
        /// <summary>
        /// Null means the root.
        /// </summary>
        public void SetCurrentMenu(DebugMenuItemSubmenu subMenu)
        {
            if (subMenu == null)
                currentMenu = rootMenu;
            else
                currentMenu = subMenu;
        }

        /// <summary>
        /// A null parent means the root. Returns the index from DebugMenuItemSubmenu.AddMenuItem,
        /// which is int.MaxValue for a duplicate.
        /// </summary>
        public int AddMenuItem(DebugMenuItem item, DebugMenuItemSubmenu parentMenu = null)
        {
            if (parentMenu == null)
            {
                return rootMenu.AddMenuItem(item);
            }
            else
            {
                return parentMenu.AddMenuItem(item);
            }
        }

        /// <summary>
        /// Clearing the root also returns the view to it. Clearing a submenu first steps up to that
        /// submenu when the current menu is its direct child, since the clear removes that child;
        /// deeper descendants are not checked.
        /// </summary>
        public void Clear(DebugMenuItemSubmenu parentMenu = null)
        {
            if (parentMenu == null)
            {
                rootMenu.Clear();
                currentMenu = rootMenu;
            }
            else //ie we are going to clear a submenu
            {
                if (currentMenu.parentMenu == parentMenu)
                {
                    currentMenu = parentMenu;
                }
                
                parentMenu.Clear();
            }

            if (currentMenu == null)
                currentMenu = rootMenu;

        }

        /// <summary>
        /// Both removal overloads switch the view to the root before removing.
        /// </summary>
        public void RemoveMenuItem(int index, DebugMenuItemSubmenu parentMenu = null)
        {
            if (parentMenu == null)
            {
                currentMenu = rootMenu;
                rootMenu.RemoveMenuItem(index);
            }
            else
            {
                currentMenu = rootMenu;
                parentMenu.RemoveMenuItem(index);
            }
        }

        public void RemoveMenuItem(DebugMenuItem item, DebugMenuItemSubmenu parentMenu = null)
        {
            if (parentMenu == null)
            {
                currentMenu = rootMenu;
                rootMenu.RemoveMenuItem(item);
            }
            else
            {
                currentMenu = rootMenu;
                parentMenu.RemoveMenuItem(item);
            }
        }
        

        public void NextSelection()
        {
            currentMenu.NextSelection();
        }

        public void PrevSelection()
        {
            currentMenu.PrevSelection();
        }

        /// <summary>
        /// Passes itself so that a submenu row can become current and a back button can go up.
        /// </summary>
        public void IncSelection(bool largeStep)
        {
            currentMenu.IncSelection(largeStep, this);
        }

        public void DecSelection(bool largeStep)
        {
            currentMenu.DecSelection(largeStep, this);
        }

        public void DrawMenu(string name, float x, float y, float w, float h)
        {
            currentMenu.DrawMenu(name, x, y, w, h);
        }
        
        /// <summary>
        /// A white texture as the style background lets GUI.backgroundColor tint it to any solid
        /// colour in DrawRect.
        /// </summary>
        private static readonly Texture2D backgroundTexture = Texture2D.whiteTexture;
        /// <summary>
        /// One style is shared by every draw; DrawString changes its text colour and then puts it
        /// back.
        /// </summary>
        private static readonly GUIStyle textureStyle = new GUIStyle { normal = new GUIStyleState { background = backgroundTexture } };

        /// <summary>
        /// A clear background hides the box texture so only the text shows. The global GUI colour
        /// and the shared style are both restored afterwards.
        /// </summary>
        public static void DrawString(Rect position, string str, Color color)
        {
            var backgroundColor = GUI.backgroundColor;
            GUI.backgroundColor = Color.clear;
            var textColor = textureStyle.normal.textColor;
            textureStyle.normal.textColor = color;

            GUI.Label(position, str, textureStyle);

            GUI.backgroundColor = backgroundColor;
            textureStyle.normal.textColor = textColor;
        }

        /// <summary>
        /// Draws a filled rectangle in the given colour, alpha included, by tinting the white
        /// texture.
        /// </summary>
        public static void DrawRect(Rect position, Color color, GUIContent content = null)
        {
            var backgroundColor = GUI.backgroundColor;
            GUI.backgroundColor = color;

            GUI.Box(position, content ?? GUIContent.none, textureStyle);
            GUI.backgroundColor = backgroundColor;
        }
    }
}
