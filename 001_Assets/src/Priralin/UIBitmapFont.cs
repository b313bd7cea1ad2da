// The glyph file of a bitmap font (UIBitmapFontInfo.resourcePath, a text resource) is plain text, one entry a line,
// numbers in pixels:
//
//   charSize 32          the height of every glyph cell: the font's native size
//   sheet 256 128        the width and height of the glyph sheet, which is the sprite info.spriteId in the draw call's atlas
//   glyph 65 0 0 20      a character code, then the left, top (from the sheet's top) and width of its cell
//
// A glyph advances the pen by its width plus info.spacingX; lines are charSize plus info.spacingY apart. Everything
// scales by fontSize / charSize. A character without a glyph is drawn as '?' when the font has one, else skipped.
namespace Priralin
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using UnityEngine;

	public class UIBitmapFont
	{
		private class Glyph
		{
			public float x, y, width;
		}

		public UIBitmapFontInfo info;
		public float charSize;

		private float sheetWidth;
		private float sheetHeight;
		private Dictionary<char, Glyph> glyphs = new Dictionary<char, Glyph>();
		private Rect sheetUVs;

		public static UIBitmapFont FromInfo(UIBitmapFontInfo info)
		{
			TextAsset asset = Resources.Load(info.resourcePath) as TextAsset;
			if(asset == null)
			{
				Debug.LogError("Unable to load bitmap font " + info.resourcePath);
				return null;
			}

			UIBitmapFont font = new UIBitmapFont();
			font.info = info;
			foreach(string line in asset.text.Split('\n'))
			{
				string[] words = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if(words.Length == 0)
					continue;

				float[] numbers = new float[words.Length - 1];
				for(int i = 1; i < words.Length; i++)
					numbers[i - 1] = float.Parse(words[i], CultureInfo.InvariantCulture);

				if(words[0] == "charSize")
					font.charSize = numbers[0];
				else if(words[0] == "sheet")
				{
					font.sheetWidth = numbers[0];
					font.sheetHeight = numbers[1];
				}
				else if(words[0] == "glyph")
				{
					Glyph glyph = new Glyph();
					glyph.x = numbers[1];
					glyph.y = numbers[2];
					glyph.width = numbers[3];
					font.glyphs[(char)numbers[0]] = glyph;
				}
			}
			return font;
		}

		// Finds the glyph sheet in the atlas, so glyph cells can be turned into atlas UVs. A label is measured before it is in a
		// draw call too (a template's text set at its Init, an info grid filled before it joins its popup): it has no atlas yet,
		// and reads the sheet when it is added to its draw call.
		public void ReadTextureRect(UITextureAtlas atlas)
		{
			if(atlas == null)
				return;
			UISprite sprite = atlas.FindSprite(info.spriteId);
			if(sprite == null)
			{
				Debug.LogError("Unable to find font sprite " + info.spriteId);
				return;
			}
			sheetUVs = sprite.GetUVs();
		}

		private Glyph FindGlyph(char c)
		{
			Glyph glyph;
			if(glyphs.TryGetValue(c, out glyph) || glyphs.TryGetValue('?', out glyph))
				return glyph;
			return null;
		}

		// A colour code in the text, "#RRGGBBAA", colours the characters after it and is not drawn itself.
		private static bool ReadColorCode(string line, int i, ref Color color)
		{
			uint rgba;
			if(line[i] != '#' || i + 9 > line.Length || !uint.TryParse(line.Substring(i + 1, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
				return false;
			color = new Color((rgba >> 24) / 255f, ((rgba >> 16) & 255) / 255f, ((rgba >> 8) & 255) / 255f, (rgba & 255) / 255f);
			return true;
		}

		private float CalcLineWidth(string line, float scale, int extraKerning)
		{
			float w = 0;
			Color code = Color.white;
			for(int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if(ReadColorCode(line, i, ref code))
				{
					i += 8;
					continue;
				}
				Glyph glyph = FindGlyph(c);
				if(glyph != null)
					w += (glyph.width + info.spacingX + extraKerning) * scale;
			}
			return w;
		}

		private float CalcLineHeight(float scale)
		{
			return (charSize + info.spacingY) * scale;
		}

		public Vector2 CalcTextSize(string text, float fontSize, int extraKerning)
		{
			float scale = fontSize / charSize;
			string[] lines = text.Split('\n');
			float width = 0;
			foreach(string line in lines)
				width = Mathf.Max(width, CalcLineWidth(line, scale, extraKerning));
			return new Vector2(width, lines.Length * CalcLineHeight(scale));
		}

		// Breaks the text into lines no wider than maxWidth, between words (a word wider than maxWidth gets a line of its own).
		public string WordWrapText(string text, float fontSize, float maxWidth, int extraKerning)
		{
			float scale = fontSize / charSize;
			List<string> wrapped = new List<string>();
			foreach(string line in text.Split('\n'))
			{
				string current = null;
				foreach(string word in line.Split(' '))
				{
					string longer = current == null ? word : current + " " + word;
					if(current != null && CalcLineWidth(longer, scale, extraKerning) > maxWidth)
					{
						wrapped.Add(current);
						current = word;
					}
					else
						current = longer;
				}
				wrapped.Add(current);
			}
			return string.Join("\n", wrapped.ToArray());
		}

		// Emits one quad per glyph, line by line from the top of rect; lineAlign's column places each line in rect's width.
		public void Print(Rect rect, string text, UIVEList<Vector3> verts, UIVEList<Vector2> uvs, UIVEList<Color> colors,
		                  UIVEList<int> indices, Color color, float fontSize, float z, UIAlignment lineAlign, int extraKerning)
		{
			float scale = fontSize / charSize;
			float height = charSize * scale;
			float y = rect.y;
			foreach(string line in text.Split('\n'))
			{
				float x = rect.x;
				float lineWidth = CalcLineWidth(line, scale, extraKerning);
				if(lineAlign == UIAlignment.top || lineAlign == UIAlignment.center || lineAlign == UIAlignment.bottom)
					x += (rect.width - lineWidth) / 2;
				else if(lineAlign == UIAlignment.topRight || lineAlign == UIAlignment.centerRight || lineAlign == UIAlignment.bottomRight)
					x += rect.width - lineWidth;

				for(int n = 0; n < line.Length; n++)
				{
					char c = line[n];
					if(ReadColorCode(line, n, ref color))
					{
						n += 8;
						continue;
					}
					Glyph glyph = FindGlyph(c);
					if(glyph == null)
						continue;

					float width = glyph.width * scale;
					int start = verts.Count;
					verts.Add(new Vector3(x, y, z));
					verts.Add(new Vector3(x + width, y, z));
					verts.Add(new Vector3(x, y + height, z));
					verts.Add(new Vector3(x + width, y + height, z));

					float left = sheetUVs.x + sheetUVs.width * glyph.x / sheetWidth;
					float right = sheetUVs.x + sheetUVs.width * (glyph.x + glyph.width) / sheetWidth;
					float top = sheetUVs.yMax - sheetUVs.height * glyph.y / sheetHeight;
					float bottom = sheetUVs.yMax - sheetUVs.height * (glyph.y + charSize) / sheetHeight;
					uvs.Add(new Vector2(left, top));
					uvs.Add(new Vector2(right, top));
					uvs.Add(new Vector2(left, bottom));
					uvs.Add(new Vector2(right, bottom));

					for(int i = 0; i < 4; i++)
						colors.Add(color);

					indices.Add(start + 0);
					indices.Add(start + 2);
					indices.Add(start + 1);
					indices.Add(start + 1);
					indices.Add(start + 2);
					indices.Add(start + 3);

					x += (glyph.width + info.spacingX + extraKerning) * scale;
				}
				y += CalcLineHeight(scale);
			}
		}
	}

} // namespace
