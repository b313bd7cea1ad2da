/*
 * Holds static registries keyed by id: control factories by type name, control infos, texture
 * atlases, fonts and colours. RegisterConfig fills the infos, atlases, fonts and colours from a
 * parsed config, linking each control info to its base through SetupBaseControls. CreateControl
 * later builds a control by calling the factory for the info's type and then Init with that info.
 * AtlasChanged reloads an atlas from an editor asset path and notifies atlasChangedCallback.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Priralin {
// Module that retains all the registered controls, atlases, and fonts.
// It also creates new controls based on an id defined in an XML config.
// See UIConfig for the Load configuration file format.
public static class UISystem {
    // Factory method for creating a new control.
    public delegate UIControl UIControlCreate();
    /// <summary>
    /// Receives the resource path of an atlas reloaded by AtlasChanged, without the Resources
    /// folder or the extension.
    /// </summary>
    public delegate void AtlasChangedCallback(string atlasPath);

    /// <summary>
    /// When set, MakePixelPerfect rounds every rect it is given to whole pixels.
    /// </summary>
    public static bool pixelPerfect = false;

    // Internal properties.
    private static Dictionary<string, UIControlCreate> creators = new Dictionary<string, UIControlCreate>();
    /// <summary>
    /// Keyed by control id. Each info's baseInfo chain is set up before the info is stored.
    /// </summary>
    private static Dictionary<string, UIControlInfo> controlInfos = new Dictionary<string, UIControlInfo>();
    private static Dictionary<string, UITextureAtlas> atlases = new Dictionary<string, UITextureAtlas>();
    private static Dictionary<string, UIFont> fonts = new Dictionary<string, UIFont>();
    /// <summary>
    /// Read by HasRegisteredColor and GetRegisteredColor.
    /// </summary>
    private static Dictionary<string, UIColorInfo> colors = new Dictionary<string, UIColorInfo>();

    // Called whenever the atlas has been reloaded.
    public static AtlasChangedCallback atlasChangedCallback = null;

    // static constructor adds all the System-defined UIControls to the creators dictionary.
    static UISystem() {
        // Built-in types. A type with a creator needs no baseInfo, and "add_to" builds the same
        // container class as "container".
        RegisterCreator("sprite", delegate()
        {
            return new UIControl_Sprite();
        });
        RegisterCreator("nineslice", delegate()
        {
            return new UIControl_NineSlice();
        });
        RegisterCreator("container", delegate()
        {
            return new UIControl_Container();
        });
        RegisterCreator("add_to", delegate()
        {
            return new UIControl_Container();
        });
        RegisterCreator("label", delegate()
        {
            return new UIControl_Label();
        });
        RegisterCreator("button", delegate()
        {
            return new UIControl_Button();
        });
        RegisterCreator("drawcall", delegate()
        {
            return new UIControl_DrawCall();
        });
        RegisterCreator("scrollpane", delegate()
        {
            return new UIControl_ScrollPane();
        });
        RegisterCreator("grid", delegate()
        {
            return new UIControl_Grid();
        });
        RegisterCreator("prefab", delegate()
        {
            return new UIControl_Prefab();
        });
        RegisterCreator("togglebutton", delegate()
        {
            return new UIControl_ToggleButton();
        });
    }

    /// <summary>
    /// Each field is rounded on its own, so x 10.4 and width 20.4 become 10 and 20.
    /// </summary>
    public static Rect MakePixelPerfect(Rect r) {
        if (pixelPerfect) {
            r.x = Mathf.RoundToInt(r.x);
            r.y = Mathf.RoundToInt(r.y);
            r.width = Mathf.RoundToInt(r.width);
            r.height = Mathf.RoundToInt(r.height);
        }

        return r;
    }

    // Registers a factory method by the type that will be used as a type for
    // UIControls ("type" in the UIConfig xml config).
    public static void RegisterCreator(string type, UIControlCreate factoryMethod) {
        if (factoryMethod == null) {
            Debug.LogError("Cannot register null factoryMethod!");
            return;
        }

        // A duplicate type replaces the earlier factory after the warning.
        if (creators.ContainsKey(type))
            Debug.LogWarning("Control type '" + type + "' already registered");

        creators[type] = factoryMethod;
    }

    // Looks up the config in Resources folder and uses RegisterConfig(TextAsset) to
    // iterate thru the contents.
    public static bool RegisterConfig(string configFilePath) {
        // A missing asset, or one that is not a TextAsset, gives null here.
        TextAsset asset = Resources.Load(configFilePath) as TextAsset;

        if (RegisterConfig(asset))
            return true;

        Debug.LogError("Unable to load config " + configFilePath);
        return false;
    }

    // See comments for UIConfig for the format of the xml config.
    public static bool RegisterConfig(TextAsset asset) {
        UIConfig config = UIConfig.Load(asset);
        if (config != null) {
            if (config.controls != null) {
                for (int i = 0; i < config.controls.Length; ++i) {
                    UIControlInfo info = config.controls[i];

                    // Controls are stored in config order, and each can only derive from ids
                    // already stored. So a base must appear earlier in the same config or in a
                    // config registered before it.
                    if (info != null && info.id != null) {
                        if (controlInfos.ContainsKey(info.id))
                            Debug.LogWarning("A control with id '" + info.id + "' was already registered and will be replaced.");

                        // If any link in the control or its children cannot be resolved, the
                        // control is skipped and any earlier entry with the same id stays.
                        if (!SetupBaseControls(info, null))
                            continue;

                        controlInfos[info.id] = info;
                    }
                }
            }

            if (config.atlases != null) {
                for (int i = 0; i < config.atlases.Length; ++i) {
                    UITextureAtlasInfo info = config.atlases[i];

                    RegisterAtlas(info.resourcePath, info.id);
                }
            }

            if (config.fonts != null) {
                for (int i = 0; i < config.fonts.Length; ++i) {
                    UIFontInfo info = config.fonts[i];

                    if (info != null && info.id != null) {
                        if (fonts.ContainsKey(info.id))
                            Debug.LogWarning("A font with id '" + info.id + "' was already registered and will be replaced.");

                        // FromInfo returns null for a font with no sizes, and that null is still
                        // stored, so GetFont returns null for the id.
                        fonts[info.id] = UIFont.FromInfo(info);
                    }
                }
            }

            if (config.colors != null) {
                for (int i = 0; i < config.colors.Length; ++i) {
                    UIColorInfo info = config.colors[i];

                    if (info != null && info.id != null) {
                        if (colors.ContainsKey(info.id))
                            Debug.LogWarning("A color with id '" + info.id + "' was already registered and will be replaced.");

                        colors[info.id] = info;
                    }
                }
            }
            return true;
        }
        else
            Debug.LogError("Unable to load config");

        return false;
    }

    // Loads an atlas into the atlases dictionary.
    public static bool RegisterAtlas(string resourcePath, string id) {
        // Both the path and the id must be non-empty.
        if (resourcePath == null || resourcePath.Length == 0 ||
            id == null || id.Length == 0) {
            Debug.LogError("Unable to register atlas: " + resourcePath + " " + id);
            return false;
        }

        if (atlases.ContainsKey(id)) {
            Debug.LogWarning("An atlas with id '" + id + "' was already registered and will be replaced.");
        }

        UITextureAtlas atlas = UITextureAtlas.CreateFromResourcePath(resourcePath);

        // On a failed load, any earlier atlas under this id stays registered.
        if (atlas != null) {
            atlases[id] = atlas;
            return true;
        }

        Debug.LogError("Unable to load atlas: " + resourcePath);

        return false;
    }

    /// <summary>
    /// The id is the text after the last slash. "UI/Atlases/main" gives "main", a path with no
    /// slash is returned whole, and a path ending in a slash, or null, gives null.
    /// </summary>
    public static string MakeIdFromResourcePath(string resourcePath) {
        if (resourcePath != null) {
            int lastSlash = resourcePath.LastIndexOf('/');

            if (lastSlash + 1 < resourcePath.Length) {
                string id = resourcePath.Substring(lastSlash + 1);

                if (id.Length > 0)
                    return id;
            }
        }

        return null;
    }

    // Loads an atlas into the atlases dictionary. Uses the last part of the
    // resourcePath as the id for the registered atlas.
    public static bool RegisterAtlas(string resourcePath) {
        string id = MakeIdFromResourcePath(resourcePath);

        if (id != null)
            return RegisterAtlas(resourcePath, id);
        else
            return false;
    }

    public static UITextureAtlas GetAtlasFromPath(string resourcePath) {
        string id = MakeIdFromResourcePath(resourcePath);

        // A path not yet registered is registered first. If that fails, GetTextureAtlas logs an
        // error and returns null.
        if (id != null && atlases.ContainsKey(id))
            return GetTextureAtlas(id);
        else
            RegisterAtlas(resourcePath, id);

        return GetTextureAtlas(id);
    }

    // Called by RegisterConfig to setup the baseInfo hierarchy of registered controls.
    private static bool SetupBaseControls(UIControlInfo info, UIControlInfo parentInfo = null) {
        // Types with a creator are built-ins and need no base. Any other type names a control to
        // inherit from, either a child of the parent's base or a registered control.
        if (!creators.ContainsKey(info.type != null ? info.type : string.Empty)) {
            // derived control: set baseInfo
            if (parentInfo != null && parentInfo.baseInfo != null) {
                // A child is first matched by its id among the children of the parent's base. The
                // matched base child is then passed to the parent's AddChildToIgnore.
                info.baseInfo = parentInfo.baseInfo.FindCombinedChild(info.id);

                // if found, then add it to the list of children to ignore
                if (info.baseInfo != null)
                    parentInfo.AddChildToIgnore(info.baseInfo);
            }

            // otherwise, look it up from the registered controlInfos
            if (info.baseInfo == null) {
                info.baseInfo = FindControlInfo(info.type);

                if (info.baseInfo == null) {
                    Debug.LogError("Could not find control type: " + info.type);
                    return false;
                }
            }
        }

        // Recurses into the children with this info as their parent. A single failing child fails
        // the whole control.
        if (info.children != null) {
            foreach (UIControlInfo childInfo in info.children)
                if (!SetupBaseControls(childInfo, info))
                    return false;
        }

        return true;
    }

    // Finds a registered control by the id defined in the xml.
    public static UIControlInfo FindControlInfo(string id) {
        if (id != null && controlInfos.ContainsKey(id))
            return controlInfos[id];
        return null;
    }

    // Finds a registered texture atlas by id.
    public static UITextureAtlas GetTextureAtlas(string id) {
        if (id != null && atlases.ContainsKey(id))
            return atlases[id];

        Debug.LogError("Atlas is not registered: " + id);

        return null;
    }

    // Finds a registered font by id.
    public static UIFont GetFont(string id) {
        if (id != null && fonts.ContainsKey(id))
            return fonts[id];
        return null;
    }

    // Create a base control by its registered id.
    public static UIControl CreateControl(string id) {
        return CreateControl<UIControl>(id);
    }

    // Generic object. Example: CreateControl<UIControl_Container>("mycontainerid")
    public static T CreateControl<T>(string id) where T : UIControl {
        return CreateControl<T>(FindControlInfo(id));
    }

    /// <summary>
    /// Returns null without logging when info is null or its type has no creator. A null type, or a
    /// control not assignable to T, logs an error. Init runs before the cast check.
    /// </summary>
    public static T CreateControl<T>(UIControlInfo info) where T : UIControl {
        UIControl control = null;

        if (info != null) {
            if (info.type == null) {
                Debug.LogError("Cannot create a control that has null type.");
                return null;
            }

            if (creators.ContainsKey(info.type))
                control = creators[info.type]();

            if (control != null)
                control.Init(info);
        }

        if (control != null) {
            // dynamic cast
            if (control is T)
                return control as T;

            Debug.LogError("Control cannot be cast to the specified type" + (info.id != null ? ": " + info.id : string.Empty));
        }

        return null;
    }

    public static void AtlasChanged(string atlasPath) {
        if (atlasPath != null && atlasPath.Length > 0) {
            // Only paths containing this folder are handled. "Assets/Resources/UI/main.png"
            // becomes "UI/main" after dropping the folder and the four extension characters, and
            // RegisterAtlas then stores it under the id "main".
            const string resourcesFolder = "Assets/Resources/";

            int resourcesFolderIndex = atlasPath.IndexOf(resourcesFolder);
            if (resourcesFolderIndex >= 0) {
                // Assumes a dot followed by a three-letter extension.
                const int extLen = 4; // .ext

                string resourcePath = atlasPath.Substring(resourcesFolderIndex + resourcesFolder.Length);
                resourcePath = resourcePath.Substring(0, resourcePath.Length - extLen);

                // reload the atlas
                RegisterAtlas(resourcePath);

                if (atlasChangedCallback != null)
                    atlasChangedCallback(resourcePath);
            }
        }
    }

    public static bool HasRegisteredColor(string colorId) {
        return colorId != null && colors.ContainsKey(colorId);
    }

    /// <summary>
    /// Indexes the dictionary directly, so an unknown or null id throws. Check with
    /// HasRegisteredColor first.
    /// </summary>
    public static Color GetRegisteredColor(string colorId) {
        return colors[colorId].unityColor;
    }
}
}
