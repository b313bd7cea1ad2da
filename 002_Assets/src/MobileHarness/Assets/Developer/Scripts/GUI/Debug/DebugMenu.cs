/*
 * Keeps a tree of debug menu entries and draws one level of it per GUI pass. Options register a
 * callback under a slash-separated section path, and FindOrCreateSection builds any section nodes
 * that are missing. GuiUpdate walks the children of currentSection and draws a button for each
 * one. It calls each option's callback to get the label and feeds back whether that button was
 * pressed. Section buttons and Back move currentSection down and up the tree, and root and
 * currentSection are static state shared by every caller.
 */
using UnityEngine;

using System.Collections.Generic;

    public static partial class DebugMenu
    {
        /// <summary>
        /// Called on each GuiUpdate to get the button label; pressed carries the click result from
        /// the previous pass, and text is a string kept on the option between calls.
        /// </summary>
        public delegate void OnMenuOption(out string buttonText, bool pressed, ref string text);

        /// <summary>
        /// A node is either a section (sectionName set, option null) or a menu option (option set,
        /// sectionName null); GuiUpdate tells them apart by whether sectionName is null.
        /// </summary>
        public class DebugMenuOption
        {
            DebugMenuOption _parent;
            List<DebugMenuOption> children;

            public OnMenuOption option;
            /// <summary>
            /// Holds whether the option's button was pressed in the last GuiUpdate, and is handed
            /// to the callback on the next pass.
            /// </summary>
            public bool state;
            public string text;

            public string sectionName;

            public DebugMenuOption(DebugMenuOption parent, OnMenuOption o)
            {
                _parent = parent;
                option = o;
                state = false;
            }

            public DebugMenuOption(string sectionName)
            {                
                this.sectionName = sectionName;
            }

            public void Remove(DebugMenuOption option)
            {
                if (children != null && option != null)
                {
                    children.Remove(option);
                }
            }

            public DebugMenuOption parent
            {
                get
                {
                    return _parent;
                }
            }

            /// <summary>
            /// The list is created on first use; Contains relies on Equals, so a child equal to an
            /// existing one is not added.
            /// </summary>
            public void AddChild(DebugMenuOption child)
            {
                if (children == null)
                {
                    children = new List<DebugMenuOption>();
                }

                if (!Contains(child))
                {
                    children.Add(child);
                }
            }

            public int childCount
            {
                get
                {
                    return children != null ? children.Count : 0;
                }
            }

            public DebugMenuOption GetChild(int idx)
            {
                if (children != null && children.Count > idx)
                {
                    return children[idx];
                }

                return null;
            }

            /// <summary>
            /// Sections compare by sectionName. Options compare by the button text their callbacks
            /// return when invoked with pressed false, so two different callbacks that yield the
            /// same label count as equal. Comparing runs both callbacks, each with its own option's
            /// text by ref.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                DebugMenuOption optionObj = obj as DebugMenuOption;

                if (optionObj == null)
                {
                    return false;
                }

                if (sectionName != null && sectionName == optionObj.sectionName)
                {
                    return true;
                }

                if (optionObj.option == null && option!=null)
                        return false;

                if (option == null)
                    return false;

                string ot, st;

                optionObj.option(out ot, false, ref optionObj.text);
                option(out st, false, ref text);

                return ot == st;
            }

            public bool Contains(DebugMenuOption option)
            {
                return children != null ? children.Contains(option) : false;
            }

            public override int GetHashCode()
            {
                return option.GetHashCode();
            }

            /// <summary>
            /// Walks a slash path one segment at a time: "Audio/Debug" splits to [Audio, Debug], a
            /// child section Audio is reused or created under this node, and the call then recurses
            /// on "Debug" beneath it. Null or empty names return null.
            /// </summary>
            public DebugMenuOption FindOrCreateSection(string name)
            {
                if (name == null || name.Length == 0)
                {
                    return null;
                }

                string[] split = name.Split(new char[] { '/' });

                if (children != null)
                {
                    foreach (DebugMenuOption option in children)
                    {
                        if (option.sectionName == split[0])
                        {
                            if (split.Length == 1)
                            {
                                return option;
                            }
                            else
                            {
                                return option.FindOrCreateSection(name.Substring(name.IndexOf('/')+1));
                            }
                        }
                    }
                }

                // The new section gets this node as parent so FullSectionName and the Back button
                // can walk upwards.
                DebugMenuOption newSection = new DebugMenuOption(this, null);
                newSection.sectionName = split[0];

                AddChild(newSection);

                if (split.Length == 1)
                {
                    return newSection;
                }
                else
                {
                    return newSection.FindOrCreateSection(name.Substring(name.IndexOf('/') + 1));
                }
            }

            /// <summary>
            /// Builds the path from the root down to this node and names any unnamed node Main; a
            /// section Audio directly under root yields "Main/Audio".
            /// </summary>
            public string FullSectionName()
            {
                string ret = sectionName;
                    
                if (ret == null || ret.Length == 0)
                {
                    ret = "Main";
                }

                DebugMenuOption parent = this.parent;

                while (parent != null)
                {
                    string name = parent.sectionName;

                    if (name == null || name.Length == 0)
                    {
                        name = "Main";
                    }

                    ret = name + "/" + ret;

                    parent = parent.parent;
                }

                return ret;
            }

            /// <summary>
            /// Depth-first search for the first option holding this callback; it returns right
            /// after Remove so the foreach never continues over the changed list.
            /// </summary>
            public bool FindAndRemove(OnMenuOption o)
            {
                if (children != null)
                {
                    foreach (DebugMenuOption option in children)
                    {
                        if (option.option == o)
                        {
                            children.Remove(option);
                            return true;
                        }
                        else
                        {
                            if (option.FindAndRemove(o))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// root has no callback and no section name; currentSection is the node whose children
        /// GuiUpdate draws.
        /// </summary>
        public static DebugMenuOption root = new DebugMenuOption(null, null);
        public static DebugMenuOption currentSection = root;

        /// <summary>
        /// Vertical offset of the first button, leaving the top row for the section path label.
        /// </summary>
        static int startY = 30;

        public static void Reset()
        {            
            root = new DebugMenuOption(null, null);
            currentSection = root;            
        }

        /// <summary>
        /// A null section attaches the option directly to root; otherwise the path is created as
        /// needed. An option whose label equals a sibling's is not added.
        /// </summary>
        public static void AddMenuOption(OnMenuOption o, string section = null)
        {
            DebugMenuOption parent = null;

            if (section == null)
            {
                parent = root;
            }
            else
            {
                parent = root.FindOrCreateSection(section);
            }

            DebugMenuOption newOption = new DebugMenuOption(parent, o);
            parent.AddChild(newOption);
        }

        public static bool RemoveMenuOption(OnMenuOption o)
        {
            // root is created with a null callback, so passing null clears the whole menu.
            if (root.option == o)
            {
                RemoveAllMenuOptions();
                return true;
            }
            else
            {
                return root.FindAndRemove(o);
            }
        }

        public static void RemoveAllMenuOptions()
        {
            root = new DebugMenuOption(null, null);
            currentSection = root;
        }

        public static void GuiUpdate()
        {
            Vector2 buttonSize = new Vector2(200, 60);
            Vector2 buttonPos = new Vector2(0, startY);
            Vector2 sectionNameButtonPos = new Vector2(0, 0);

            DrawLabel(currentSection.FullSectionName(), ref sectionNameButtonPos, buttonSize);
            
            for (int i = 0; i < currentSection.childCount; i++)
            {
                DebugMenuOption option = currentSection.GetChild(i);

                if (option.sectionName != null)
                {
                    if (DrawButton(option.sectionName, ref buttonPos, buttonSize))
                    {
                        currentSection = option;
                        if (currentSection.parent == null)
                        {
                            Debug.LogError("Parent is null!");
                        }
                    }
                }
                else
                {
                    string outText;

                    // The callback sees the previous pass's pressed state and supplies the label;
                    // the new button result is then stored, so a click reaches the callback one
                    // GuiUpdate later.
                    option.option(out outText, option.state, ref option.text);

                    option.state = DrawButton(outText, ref buttonPos, buttonSize);
                }
            }

            // Root has no parent, so it shows no Back button.
            if (currentSection.parent != null)
            {
                if (DrawButton("Back", ref buttonPos, buttonSize))
                {
                    currentSection = currentSection.parent;
                }
            }
        }

        /// <summary>
        /// Looks the path up with FindOrCreateSection, so a missing path is first created and then
        /// detached; a null or empty path does nothing.
        /// </summary>
        public static void RemoveSection(string sectionPath)
        {
            DebugMenuOption section = root.FindOrCreateSection(sectionPath);

            if (section != null)
            {
                section.parent.Remove(section);
            }
        }
    }
