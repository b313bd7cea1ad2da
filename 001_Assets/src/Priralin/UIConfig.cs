/*
 * Loads a UI configuration from a TextAsset and hands its text to UIConfigXMLReader, which fills
 * the fonts, atlases, controls and colors arrays.
 */
using UnityEngine;

namespace Priralin {
	public class UITextureAtlasInfo {
		public string id;
		public string resourcePath;
	};

	public class UIBitmapFontInfo {
		public string resourcePath;
		public string spriteId;

		public float spacingX, spacingY;
		public float rangeMin, rangeMax;
	}

	public class UIFontInfo {
		public string id;
		public UIBitmapFontInfo[] sizes;
	};

	public class UIColorInfo {
		public string id;
		public string color;

        public Color unityColor { get { return UIControlInfo.ParseColorString(color, Color.white); } }
    }

	public class UIConfig {
		public UIFontInfo[] fonts;
		public UITextureAtlasInfo[] atlases;
		public UIControlInfo[] controls;
		public UIColorInfo[] colors;
		
		public static UIConfig Load(string path) {
			// The "as" cast yields null both when no resource exists at the path and when it is
			// not a TextAsset, so either case returns null.
			var asset = Resources.Load(path) as TextAsset;
			if (asset != null) {
				return Load(asset);
			}
			return null;
		}

		public static UIConfig Load(TextAsset asset) {
			UIConfig config = null;
			if (asset != null) {
				config = UIConfigXMLReader.Load(asset.text);
			}
			return config;
		}
	};
};
