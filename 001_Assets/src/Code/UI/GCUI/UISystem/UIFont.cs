using System.Collections.Generic;

using UnityEngine;

namespace Priralin {
// This class implements a hiearchy of UIBitmapFonts. This class chooses the
// appropriately sized bitmap font based on the requested size.
//
// For a UIControl to use a UIFont, it must have the following properties:
//		font="font_id_attribute_of_uifont"
// 		charSize="85" (the requested pixel size of the character that UIControl will draw)
public class UIFont {
    public string id;
    private List<UIBitmapFont> fontSizes = new List<UIBitmapFont>();

    public void AddBitmapFont(UIBitmapFont bitmapFont) {
        if (bitmapFont != null) {
            for (int i = 0; i < fontSizes.Count; ++i) {
                if (bitmapFont.charSize < fontSizes[i].charSize) {
                    fontSizes.Insert(i, bitmapFont);
                    return;
                }
            }
            fontSizes.Add(bitmapFont);
        }
    }

    public UIBitmapFont GetBestSize(float desiredSize) {
        int bestIndex = fontSizes.Count - 1;

        for (int i = 0; i < fontSizes.Count; ++i) {
            if (fontSizes[i].info.rangeMin <= desiredSize && desiredSize < fontSizes[i].info.rangeMax) {
                bestIndex = i;
                break;
            }
        }

        return fontSizes[bestIndex];
    }

    public static UIFont FromInfo(UIFontInfo fontInfo) {
        if (fontInfo == null || fontInfo.sizes == null || fontInfo.sizes.Length == 0) {
            Debug.LogError("fontInfo is null or doesn't contain any <fontsize /> elements");
            return null;
        }

        UIFont font = new UIFont();
        font.id = fontInfo.id;

        for (int i = 0; i < fontInfo.sizes.Length; ++i)
            font.AddBitmapFont(UIBitmapFont.FromInfo(fontInfo.sizes[i]));

        return font;
    }
}
}
