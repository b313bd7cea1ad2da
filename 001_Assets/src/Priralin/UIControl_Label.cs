/*
 * Label control that turns its text into mesh data for the nearest parent draw call, using a
 * bitmap font picked from a UIFont by fontSize. Init resolves the font and the first text.
 * Redimension settles fontSize and sizes the control to the text, or wraps the text to the width
 * when fitToParentWidth is set. Draw prints the case-adjusted, optionally wrapped text into the
 * shared vertex lists. Changing the text marks the draw call dirty and realigns the label.
 */
namespace Priralin
{
	using UnityEngine;
	
	public class UIControl_Label : UIControl_Drawable
	{
		public UIFont font;
		private string _text = string.Empty;
		public float fontSize = 20;
		
		public UIControl_Label() {}
		
		public string text
		{
			get { return _text; }
			set {
				// Equal text returns early, so no rebuild or realign is triggered; null is stored
				// as an empty string.
				if(_text == value)
					return;
				_text = value == null ? string.Empty : value;
				
				// An unparented label only stores the text; a parented one notifies its draw call
				// and then realigns.
				if(parent != null)
				{
					DrawCallChanged();
					Realign();
				}
			}
		}
		
		private UIBitmapFont GetBitmapFont(float size)
		{
			UIBitmapFont bestFont = null;
			// Picks by the fontSize field rather than the size argument, and returns null when
			// Init resolved no font, in which case callers neither draw nor resize.
			if(this.font != null)
				bestFont = font.GetBestSize(this.fontSize);
			
			return bestFont;
		}
		
		public override void Draw (Texture2D texture, UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, 
		                           UIVEList<int> indices, UIVEList<Color> colors)
		{
			Rect pixelPerfect = UISystem.MakePixelPerfect(this.ComputeRenderRect());
			
			UIBitmapFont bestFont = GetBitmapFont(this.fontSize);
			
			if(bestFont != null)
			{
				Color color = info.GetColor(Color.white);
				UIAlignment wordWrapAlign = UIAlignment.none;
				string printText = GetCaseAdjustedText();
				// Wrapped text is aligned by info.textAlign; unwrapped text is printed with no
				// alignment.
				if(info.fitToParentWidth)
				{
					printText = bestFont.WordWrapText(printText, fontSize, this.dimensions.width, info.extraKerning);
					wordWrapAlign = UIAlignment.FromString(info.textAlign);
				}
				
				bestFont.Print(pixelPerfect, printText, vertices, uvs, colors, indices, color, fontSize, CalcZOffset(), wordWrapAlign, info.extraKerning);
			}
		}
		
		string GetCaseAdjustedText()
		{
			string text = this.text;
			if(info.forceCase != null && info.forceCase.Length > 0)
			{
				string fc = info.forceCase;
				// "lower" is checked first, so a value containing both words gives lowercase.
				if(fc.Contains("lower"))
					text = text.ToLower();
				else if(fc.Contains("upper"))
					text = text.ToUpper();
			}
			return text;
		}
		
		public override void Redimension ()
		{
			UIBitmapFont bestFont = GetBitmapFont(this.fontSize);
			if(bestFont != null)
			{
				// An encoded size is read relative to the parent's dimensions; otherwise the
				// bitmap's own character size becomes fontSize.
				if(info.fontSize != null && info.fontSize.Length > 0 && parent != null)
				{
					Rect parentRect = parent.dimensions;
					if(!ReadEncodedDimension(info.fontSize, parentRect, false, ref fontSize))
						Debug.LogError("Failed to set encoded font dimensions for control " + (id != null ? id : string.Empty));
				}
				else if(font != null)
					fontSize = bestFont.charSize;

				// the bitmap for the size just read: the one Draw will print with
				bestFont = GetBitmapFont(this.fontSize);
				bestFont.ReadTextureRect(GetTextureAtlas());

				if(!info.fitToParentWidth)
				{ // then label simply sets its dimensions to fit the text
					Vector2 size = bestFont.CalcTextSize(GetCaseAdjustedText(), fontSize, info.extraKerning);
					Rect tmpDim = dimensions;
					tmpDim.width = size.x;
					tmpDim.height = size.y;
					dimensions = tmpDim;
				}
				else
				{ // then label adds additional line breaks as needed, and its parent
				  // must decide how the it is displayed
					base.Redimension();
					// The base sizing has already set the width, so the wrapped text only decides
					// the height.
					string temp = bestFont.WordWrapText(GetCaseAdjustedText(), fontSize, this.dimensions.width, info.extraKerning);
					Vector2 size = bestFont.CalcTextSize(temp, fontSize, info.extraKerning);
					Rect tmpDim = dimensions;
					tmpDim.height = size.y;
					dimensions = tmpDim;
					// Reposition the text to let the parent decide how to place it
					Reposition();
				}
			}
		}
		
		public override void Init(UIControlInfo info)
		{
			base.Init (info);
			
			if(info.fontId != null)
			{
				font = UISystem.GetFont(info.fontId);
				if(font == null)
					Debug.LogError("Couldn't locate font id " + info.fontId);
			}
			else
				Debug.LogError("Label control without font: " + info.id);

			if(info.text != null && info.text.Length > 0)
				text = info.text;
			
			// Runs after the info.text assignment, so a textId overrides literal text when both
			// are given.
			if(info.textId != null && info.textId.Length > 0)
				text = UIText.Get(info.textId);
		}
	}
	
} // namespace
