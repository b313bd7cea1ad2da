/*
 * Stores each UI control's settings as sparse, typed property slots keyed by the integer constants
 * of the nested key classes. Every getter first checks this control's own slot and then walks the
 * baseInfo chain, so a control inherits any value it leaves unset and falls back to a per-property
 * default at the end. Children combine the same way: this control's own children come first, then
 * the base's combined children, minus those added to an ignore list. Colors are kept as
 * "r,g,b[,a]" strings of 0–255 integers, and the size setters split "w,h" strings into paired
 * width and height properties.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Priralin
{
	public class UIControlInfo 
	{
		//--------------------------------------
		// Constants
		//--------------------------------------

		private static class Value {
			/// <summary>
			/// Index into the properties string array, which is allocated with length _Size, so a
			/// new key must stay below _Size or _Size must be raised.
			/// </summary>
			public const int align				=   0;
			public const int atlasId			=   1;
			public const int axis				=   2;
			public const int borderSize			=   3;			
			public const int color				=   4;
			public const int customTexture		=   5;
			public const int disabledControlId	=   6;
			public const int downControlId		=   7;
			public const int fontId				=   8;
			public const int fontSize			=   9;
			public const int handlers			=  10;
			public const int heightDeduction	=  11;
			public const int materialPath		=  12;
			public const int maxHeight			=  13;
			public const int maxWidth			=  14;
			public const int minHeight			=  15;
			public const int minWidth			=  16;
			public const int normalControlId	=  17;
			public const int onBecomeVisibleAnim=  18;
			public const int resourcePath		=  19;
			public const int spacing			=  20;
			public const int spriteId			=  21;
			public const int text				=  22;
			public const int textId				=  23;
			public const int textAlign			=  24;
			public const int widthDeduction		=  25;
			public const int zOffsetId			=  26;
			public const int forceShader		=  27;
			public const int forceCase			=  28;
			public const int metadata			=  29;
			public const int _Size				=  30;
		}
		
		private static class BoolValue {
			/// <summary>
			/// Index into the bool map; EnumMap_Bool.Create uses _Size as its array length, so it
			/// must stay one above the highest key.
			/// </summary>
			public const int autoRepeat						= 0;
			public const int clipChildren					= 1;
			public const int enableClipping					= 2;
			public const int fitChildren					= 3;
			public const int fitToParentWidth				= 4;
			public const int flipUVsHorizontally			= 5;
			public const int flipUVsVertically				= 6;
			public const int preserveAspect					= 7;
			public const int preserveSpriteDimensions		= 8;
			public const int inheritZOffset					= 9;
			public const int scrollSensitive				= 10;
			public const int sortChildren					= 11;
			public const int updateChildren					= 12;
			public const int useWholeTexture				= 13;
			public const int keepWithinView					= 14;
			public const int allowOnlyOneButtonDown			= 15;
			public const int _Size							= 16;
		}
		
		private static class FloatValue {
			public const int momentumFactor 	= 0;
			public const int sortOrder			= 1;
			public const int zOffset			= 2;
			public const int _Size				= 3;
		}
		
		private static class CommonValue {
			/// <summary>
			/// Keys into commonProperties, the one string array every instance allocates up front.
			/// </summary>
			public const int type				= 0;
			public const int id					= 1;
			public const int height				= 2;
			public const int width				= 3;
			public const int offset				= 4;
			public const int _Size				= 5;
		}

		private static class IntValue {
			public const int columns				= 0;
			public const int rows					= 1;
			public const int interactionPriority	= 2;
			public const int extraKerning			= 3;
			public const int _Size					= 4;
		}
		
		private static class Vector4Value {
			public const int innerUVs		= 0;
			public const int _Size			= 1;
		}

		//--------------------------------------
		// Members
		//--------------------------------------

		private class EnumMap_Float
		{
			/// <summary>
			/// Records which slots were explicitly set, so a stored false, 0 or zero vector still
			/// counts as set and stops the lookup from falling through to baseInfo.
			/// </summary>
			private bool[] assignedValues;
			private float[] values;
			private EnumMap_Float() { }
			public static EnumMap_Float Create(int size)
			{
				return new EnumMap_Float()
				{
					values = new float[size],
					assignedValues = new bool[size],
				};
			}
			
			public void Set(int key, float value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
			
			public float Get(int key)
			{
				return values[key];
			}
			
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
			
			/// <summary>
			/// Only clears the flag and leaves the old value in the array; the getters check
			/// ContainsKey first, so the key reads as unset and the lookup moves on to baseInfo.
			/// </summary>
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		};
		
		private class EnumMap_Vector4
		{
			private bool[] assignedValues;
			private Vector4[] values;
			private EnumMap_Vector4() { }
			public static EnumMap_Vector4 Create(int size)
			{
				return new EnumMap_Vector4()
				{
					values = new Vector4[size],
					assignedValues = new bool[size],
				};
			}
			
			public void Set(int key, Vector4 value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
			
			public Vector4 Get(int key)
			{
				return values[key];
			}
			
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
			
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		};
		
		private class EnumMap_Bool
		{
			private bool[] assignedValues;
			private bool[] values;
			private EnumMap_Bool() { }
			public static EnumMap_Bool Create(int size)
			{
				return new EnumMap_Bool()
				{
					values = new bool[size],
					assignedValues = new bool[size],
				};
			}
			
			public void Set(int key, bool value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
			
			public bool Get(int key)
			{
				return values[key];
			}
			
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
			
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		};
		
		private class EnumMap_Int
		{
			private bool[] assignedValues;
			private int[] values;
			private EnumMap_Int() { }
			public static EnumMap_Int Create(int size)
			{
				return new EnumMap_Int()
				{
					values = new int[size],
					assignedValues = new bool[size],
				};
			}
			
			public void Set(int key, int value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
			
			public int Get(int key)
			{
				return values[key];
			}
			
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
			
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		};
		
		/// <summary>
		/// Allocated for every control, unlike the other property stores, which are created on
		/// their first set.
		/// </summary>
		string[] commonProperties = new string[CommonValue._Size];

		/// <summary>
		/// Parent in the inheritance chain; every Get*Property helper and the combined-children
		/// methods recurse through it.
		/// </summary>
		public UIControlInfo baseInfo;
		public UIControlInfo[] children;

		// Properties
		string[] properties;
		/// <summary>
		/// Each typed map stays null until its first Set call, so a control that sets nothing of
		/// that type costs no allocation.
		/// </summary>
		EnumMap_Float floatProperties;
		EnumMap_Vector4 vector4Properties;
		EnumMap_Bool boolProperties;
		EnumMap_Int intProperties;

		// Combined children iteration
		List<UIControlInfo> combinedChildrenToIgnore;

		//--------------------------------------
		// Propeties
		//--------------------------------------

		public string align {
			// Every string getter passes a null default, so a key left unset along the whole chain
			// reads as null.
			get { return GetProperty(Value.align, null); }
			set { SetProperty(Value.align, value); }
		}

		public string atlasId {
			get { return GetProperty(Value.atlasId, null); }
			set { SetProperty(Value.atlasId, value); }
		}

		public bool autoRepeat {
			get { return GetBoolProperty(BoolValue.autoRepeat); }
			set { SetBoolProperty(BoolValue.autoRepeat, value); }
		}

		public bool allowOnlyOneButtonDown {
			get { return GetBoolProperty(BoolValue.allowOnlyOneButtonDown); }
			set { SetBoolProperty(BoolValue.allowOnlyOneButtonDown, value); }
		}

		public string axis {
			get { return GetProperty(Value.axis, null); }
			set { SetProperty(Value.axis, value); }
		}

		public string borderSize {
			get { return GetProperty(Value.borderSize, null); }
			set { SetProperty(Value.borderSize, value); }
		}

		public bool clipChildren {
			get { return GetBoolProperty(BoolValue.clipChildren); }
			set { SetBoolProperty(BoolValue.clipChildren, value); }
		}

		public string color {
			get { return GetProperty(Value.color, null); }
			set { SetProperty(Value.color, value); }
		}

		public int columns {
			get { return GetIntProperty(IntValue.columns); }
			set { SetIntProperty(IntValue.columns, value); }
		}

		public int interactionPriority {
			get { return GetIntProperty(IntValue.interactionPriority); }
			set { SetIntProperty(IntValue.interactionPriority, value); }
		}

		public string customTexture {
			get { return GetProperty(Value.customTexture, null); }
			set { SetProperty(Value.customTexture, value); }
		}

		public string disabledControlId {
			get { return GetProperty(Value.disabledControlId, null); }
			set { SetProperty(Value.disabledControlId, value); }
		}

		public string downControlId {
			get { return GetProperty(Value.downControlId, null); }
			set { SetProperty(Value.downControlId, value); }
		}

		public bool enableClipping {
			get { return GetBoolProperty(BoolValue.enableClipping); }
			set { SetBoolProperty(BoolValue.enableClipping, value); }
		}

		public int extraKerning {
			get { return GetIntProperty(IntValue.extraKerning); }
			set { SetIntProperty(IntValue.extraKerning, value); }
		}

		public bool fitChildren {
			get { return GetBoolProperty(BoolValue.fitChildren); }
			set { SetBoolProperty(BoolValue.fitChildren, value); }
		}

		public bool keepWithinView {
			get { return GetBoolProperty(BoolValue.keepWithinView); }
			set { SetBoolProperty(BoolValue.keepWithinView, value); }	
		}
			
		public bool fitToParentWidth {
			get { return GetBoolProperty(BoolValue.fitToParentWidth); }
			set { SetBoolProperty(BoolValue.fitToParentWidth, value); }
		}

		public bool flipUVsHorizontally {
			get { return GetBoolProperty(BoolValue.flipUVsHorizontally); }
			set { SetBoolProperty(BoolValue.flipUVsHorizontally, value); }
		}

		public bool flipUVsVertically {
			get { return GetBoolProperty(BoolValue.flipUVsVertically); }
			set { SetBoolProperty(BoolValue.flipUVsVertically, value); }
		}

		public string fontId {
			get { return GetProperty(Value.fontId, null); }
			set { SetProperty(Value.fontId, value); }
		}

		public string fontSize {
			get { return GetProperty(Value.fontSize, null); }
			set { SetProperty(Value.fontSize, value); }
		}

		public string forceShader {
			get { return GetProperty(Value.forceShader, null); }
			set { SetProperty(Value.forceShader, value); }
		}

		public string forceCase {
			get { return GetProperty(Value.forceCase, null); }
			set { SetProperty(Value.forceCase, value); }
		}

		public string handlers {
			get { return GetProperty(Value.handlers, null); }
			set { SetProperty(Value.handlers, value); }
		}

		public string height {
			get { return GetCommonProperty(CommonValue.height, null); }
			set { SetCommonProperty(CommonValue.height, value); }
		}

		public string heightDeduction {
			get { return GetProperty(Value.heightDeduction, null); }
			set { SetProperty(Value.heightDeduction, value); }
		}

		public string id {
			get { return GetCommonProperty(CommonValue.id, null); }
			set { SetCommonProperty(CommonValue.id, value); }
		}

		public bool hasInnerUVs { 
			// True if this control or any base set innerUVs; innerUVs alone cannot tell an unset
			// value from an explicit Vector4.zero.
			get { return HasVector4Property(Vector4Value.innerUVs); }
		}

		public Vector4 innerUVs {
			get { return GetVector4Property(Vector4Value.innerUVs); }
			set { SetVector4Property(Vector4Value.innerUVs, value); }
		}

		public string materialPath {
			get { return GetProperty(Value.materialPath, null); }
			set { SetProperty(Value.materialPath, value); }
		}

		public string maxHeight {
			get { return GetProperty(Value.maxHeight, null); }
			set { SetProperty(Value.maxHeight, value); }
		}

		public string maxWidth {
			get { return GetProperty(Value.maxWidth, null); }
			set { SetProperty(Value.maxWidth, value); }
		}

		public string metadata {
			get { return GetProperty(Value.metadata, null); }
			set { SetProperty(Value.metadata, value); }
		}

		public string minHeight {
			get { return GetProperty(Value.minHeight, null); }
			set { SetProperty(Value.minHeight, value); }
		}

		public string minWidth {
			get { return GetProperty(Value.minWidth, null); }
			set { SetProperty(Value.minWidth, value); }
		}

		public float momentumFactor {
            // 0.83 is returned only when neither this control nor any base has set momentumFactor.
            get { return GetFloatProperty(FloatValue.momentumFactor, 0.83f); }
			set { SetFloatProperty(FloatValue.momentumFactor, value); }
		}

		public string normalControlId {
			get { return GetProperty(Value.normalControlId, null); }
			set { SetProperty(Value.normalControlId, value); }
		}

		public string onBecomeVisibleAnim {
			get { return GetProperty(Value.onBecomeVisibleAnim, null); }
			set { SetProperty(Value.onBecomeVisibleAnim, value); }
		}

		public string offset {
			get { return GetCommonProperty(CommonValue.offset, null); }
			set { SetCommonProperty(CommonValue.offset, value); }
		}

		public bool preserveAspect {
			get { return GetBoolProperty(BoolValue.preserveAspect); }
			set { SetBoolProperty(BoolValue.preserveAspect, value); }
		}

		public bool preserveSpriteDimensions {
			get { return GetBoolProperty(BoolValue.preserveSpriteDimensions); }
			set { SetBoolProperty(BoolValue.preserveSpriteDimensions, value); }
		}

		public bool inheritZOffset {
			get { return GetBoolProperty(BoolValue.inheritZOffset); }
			set { SetBoolProperty(BoolValue.inheritZOffset, value); }
		}
		
		public string resourcePath {
			get { return GetProperty(Value.resourcePath, null); }
			set { SetProperty(Value.resourcePath, value); }
		}

		public int rows {
			get { return GetIntProperty(IntValue.rows); }
			set { SetIntProperty(IntValue.rows, value); }
		}

		public bool scrollSensitive {
			get { return GetBoolProperty(BoolValue.scrollSensitive); }
			set { SetBoolProperty(BoolValue.scrollSensitive, value); }
		}

		public bool sortChildren {
			get { return GetBoolProperty(BoolValue.sortChildren); }
			set { SetBoolProperty(BoolValue.sortChildren, value); }
		}

		public float sortOrder {
			get { return GetFloatProperty(FloatValue.sortOrder); }
			set { SetFloatProperty(FloatValue.sortOrder, value); }
		}

		public string spacing {
			get { return GetProperty(Value.spacing, null); }
			set { SetProperty(Value.spacing, value); }
		}

		public string spriteId {
			get { return GetProperty(Value.spriteId, null); }
			set { SetProperty(Value.spriteId, value); }
		}

		public string text {
			get { return GetProperty(Value.text, null); }
			set { SetProperty(Value.text, value); }
		}

		public string textId {
			get { return GetProperty(Value.textId, null); }
			set { SetProperty(Value.textId, value); }
		}

		public string textAlign {
			get { return GetProperty(Value.textAlign, null); }
			set { SetProperty(Value.textAlign, value); }
		}

		public bool updateChildren {
			// Unlike the other bools, an unset updateChildren reads as true.
			get { return GetBoolProperty(BoolValue.updateChildren, defaultValue:true); }
			set { SetBoolProperty(BoolValue.updateChildren, value); }
		}

		public bool useWholeTexture {
			get { return GetBoolProperty(BoolValue.useWholeTexture); }
			set { SetBoolProperty(BoolValue.useWholeTexture, value); }
		}

		public string width {
			get { return GetCommonProperty(CommonValue.width, null); }
			set { SetCommonProperty(CommonValue.width, value); }
		}

		public string widthDeduction {
			get { return GetProperty(Value.widthDeduction, null); }
			set { SetProperty(Value.widthDeduction, value); }
		}

		public float zOffset {
			// The getter can ignore the stored value: see GetZOffset.
			get { return GetZOffset(); }
			set { SetFloatProperty(FloatValue.zOffset, value); }
		}

		public string zOffsetId {
			get { return GetProperty(Value.zOffsetId, null); }
			set { SetProperty(Value.zOffsetId, value); }
		}

		// Contains all handlers, including the base control's handlers.
		public string allHandlers {
			get {
				// Reads the raw handlers slot rather than calling GetProperty, so each level
				// contributes only its own string and an inherited value is not counted twice.
				string s = (properties != null) ? properties[Value.handlers] : null;
				for (UIControlInfo baseInfo = this.baseInfo; baseInfo != null; baseInfo = baseInfo.baseInfo)
				{
					string b = (baseInfo.properties != null) ? baseInfo.properties[Value.handlers] : null;
					if (b != null && b.Length > 0) {
						// Base handlers go in front. For example, with "c" here, "b" on the base
						// and "a" on its base, s goes "c", then "b,c", then "a,b,c"; a base with
						// an empty string is skipped.
						s = (s != null && s.Length > 0) ? (b + "," + s) : b;
					}
				}
				return s;
			}
		}

		// Sets width and height by reading from a comma delimted string.
		public string size {
			set {
				string w = null, h = null;
				// On null input BreakDownDimensions returns false, and width and height keep their
				// old values.
				if (BreakDownDimensions(value, ref w, ref h)) {
					width = w;
					height = h;
				}
			}
		}

		public string sizeDeduction {
			set {
				string w = null, h = null;
				if (BreakDownDimensions(value, ref w, ref h)) {
					widthDeduction = w;
					heightDeduction = h;
				}
			}
		}

		public string minSize {
			set {
				string w = null, h = null;
				if (BreakDownDimensions(value, ref w, ref h)) {
					minWidth = w;
					minHeight = h;
				}
			}
		}

		public string maxSize {
			set {
				string w = null, h = null;
				if (BreakDownDimensions(value, ref w, ref h)) {
					maxWidth = w;
					maxHeight = h;
				}
			}
		}

		// Breakdown dimensions into "width,height"
		private static bool BreakDownDimensions(string s, ref string width, ref string height)
		{
			if (s != null) {
				// Example: "100,50" gives width "100" and height "50"; "80" gives "80" for both;
				// "1,2,3" uses only the first two parts.
				string[] dimensions = s.Split(new char[] { ',' });

				if (dimensions.Length >= 2) {
					width = dimensions[0];
					height = dimensions[1];
					return  true;
				}
				else if (dimensions.Length == 1) {
					width = dimensions[0];
					height = dimensions[0];
					return true;
				}
			}

			return false;
		}

		// Parses this control's color R,G,B,A value
		public Color GetColor(Color defaultValue)
		{
			// A color string that UISystem reports as registered takes priority over parsing it as
			// numbers.
			if (UISystem.HasRegisteredColor(color))
				return UISystem.GetRegisteredColor(color);

			return ParseColorString(color, defaultValue);
		}

		public static Color ParseColorString(string colorStr, Color defaultValue)
		{
			if (colorStr != null && colorStr.Length != 0) {
				string[] colors = colorStr.Split(new char[] { ',' });
				if (colors != null && colors.Length >= 3) {
					// Alpha starts at 255 so three-part strings come out opaque.
					int r = 0, g = 0, b = 0, a = 0xFF;
					if (int.TryParse(colors[0], out r) && int.TryParse(colors[1], out g) && int.TryParse(colors[2], out b)) {

						// A failed TryParse writes 0 to its out argument, so alpha is reset to 255
						// to keep an unparsable fourth part opaque instead of transparent.
						if (colors.Length >= 4  && int.TryParse(colors[3], out a) == false)
							a = 0xFF;

						// Example: "255,128,0" gives (1, 0.502, 0, 1). The parts are not clamped,
						// so values outside 0–255 pass through as components outside 0–1.
						return new Color((float)r / 255f, (float)g / 255f, (float)b / 255f, (float)a / 255f);
					}
				}
				// Reached when a non-empty string has fewer than three parts or one of the first
				// three fails to parse; null or empty input returns the default without logging.
				Debug.LogError("Error parsing color: " + colorStr);
			}

			return defaultValue;
		}

		// Sets this control's color R,G,B,A value
		public void SetColor(Color c)
		{
			// The int cast truncates, so the round trip can lose precision: 0.5 becomes 127, which
			// reads back as 127/255 ≈ 0.498.
			color = ((int)(c.r * 255)).ToString() + "," + ((int)(c.g * 255)).ToString() + "," + ((int)(c.b * 255)).ToString() + "," + ((int)(c.a * 255)).ToString();
		}

		//--------------------------------------
		// Combined properties
		//--------------------------------------

		public string type {
			get {
                // When a base exists, its type always wins, even if this control set its own type.
                if (baseInfo != null) {
                    return baseInfo.type;
				}

				return GetCommonProperty(CommonValue.type, null);
			}
			set { SetCommonProperty(CommonValue.type, value); }
		}

		//--------------------------------------
		// Combined children
		//--------------------------------------

		// The combined count includes the contents of baseInfo's children.
		public int combinedChildrenCount { 
			get { 
				
				// The count is own children plus the base's full combined count, minus this
				// control's ignore list; the base applies its own ignore list inside its count.
				int count = 0;
				
				if (children != null) {
					count += children.Length;
				}
				
				if (baseInfo != null) {
					count += baseInfo.combinedChildrenCount;
				}

				if (combinedChildrenToIgnore != null) {
					// AddChildToIgnore rejects duplicates, so each ignored child is subtracted
					// once.
					count -= combinedChildrenToIgnore.Count;
				}

				return count; 
			} 
		}

		UIControlInfo _GetCombinedChild(int idx)
		{
			if (children != null) {
				// Indices below children.Length address own children; larger ones are shifted into
				// the base's range. For example, with 2 own children, idx 3 becomes the base's
				// combined index 1.
				if (idx < children.Length) {
					return children[idx];
				}
				else {
					idx -= children.Length;
				}
			}
			
			if (baseInfo != null) {
				// Calls the public GetCombinedChild, so the base's own ignore list also applies to
				// its part of the range.
				return baseInfo.GetCombinedChild(idx);
			}

			// Reached when idx is past both own and base children, or is past own children and
			// there is no base.
			Debug.LogError("Index out of bounds: " + idx);
			
			return null;
		}

		// The combined children includes the elements of baseInfo.
		public UIControlInfo GetCombinedChild(int idx)
		{
			if (combinedChildrenToIgnore == null) {
				return _GetCombinedChild(idx);
			}

			// n adds the ignored count back, so it covers every raw index including the ignored
			// ones.
			for (int i = 0, n = combinedChildrenCount + combinedChildrenToIgnore.Count; i < n; i++) {
				UIControlInfo child = _GetCombinedChild(i);
				// Each ignored child met on the way pushes the target raw index up by one. For
				// example, with raw children [A,B,C] and B ignored, idx 1 passes A, bumps idx to 2
				// at B, and returns C at i = 2.
				if (ShouldIgnoreChild(child))
					idx++;
				else if (idx == i)
					return child;
			}

			return null;
		}

		// Finds the first combined child with the given ID.
		public UIControlInfo FindCombinedChild(string id)
		{
			if (id != null && id.Length > 0) {
				// A linear scan in combined order, so ignored children are never matched and an id
				// in own children shadows the same id in the base; null or empty id returns null.
				for (int i = 0, n = combinedChildrenCount; i < n; i++) {
					UIControlInfo child = GetCombinedChild(i);
					if (child != null && child.id == id)
						return child;
				}
			}
			return null;
		}

		// Used to remove items from iteration
		public void AddChildToIgnore(UIControlInfo child)
		{
			if (combinedChildrenToIgnore == null)
				combinedChildrenToIgnore = new List<UIControlInfo>();

			// Rejecting duplicates keeps combinedChildrenCount, which subtracts the list's Count,
			// consistent with the number of children actually skipped.
			if (combinedChildrenToIgnore.Contains(child)) {
				Debug.LogError("List already contains this item.");
				return;
			}

			combinedChildrenToIgnore.Add(child);
		}

		bool ShouldIgnoreChild(UIControlInfo child)
		{
			// Null children, and any control with no ignore list, are never skipped.
			if (child == null || combinedChildrenToIgnore == null)
				return false;

			return combinedChildrenToIgnore.Contains(child);
		}

		//--------------------------------------
		// Helpers
		//--------------------------------------

		private string GetProperty(int key, string defaultValue = "")
		{
			// A null slot means unset and defers to baseInfo. An explicitly set null is the same
			// as unset, so a control cannot clear a value it inherits.
			if (properties != null && properties[key] != null) {
				return properties[key];
			}
			else if (baseInfo != null) {
				return baseInfo.GetProperty(key, defaultValue);
			}
			return defaultValue;
		}
		
		private void SetProperty(int key, string value)
		{
			if (properties == null) {
				// Lazily sized to Value._Size on the first string set.
				properties = new string[Value._Size];
			}
			properties[key] = value;
		}

		private string GetCommonProperty(int key, string defaultValue = "")
		{
			// Same lookup order as GetProperty, but commonProperties is never null, so only the
			// slot is checked.
			if (commonProperties[key] != null) {
				return commonProperties[key];
			}
			else if (baseInfo != null) {
				return baseInfo.GetCommonProperty(key, defaultValue);
			}
			return defaultValue;
		}

		private void SetCommonProperty(int key, string value)
		{
			commonProperties[key] = value;
		}

		private float GetFloatProperty(int key, float defaultValue = 0.0f)
		{
			// The defaultValue is passed down the chain unchanged, so the caller's default applies
			// only after the last base.
			if (floatProperties != null && floatProperties.ContainsKey(key)) {
				return floatProperties.Get(key);
			}
			else if (baseInfo != null) {
				return baseInfo.GetFloatProperty(key, defaultValue);
			}
			return defaultValue;
		}
		
		private void SetFloatProperty(int key, float value)
		{
			if (floatProperties == null) {
				floatProperties = EnumMap_Float.Create(FloatValue._Size);
			}
			floatProperties.Set(key, value);
		}

		private bool HasVector4Property(int key)
		{
			// Follows the same chain as the getter, so hasInnerUVs agrees with whichever level
			// innerUVs is read from.
			if (vector4Properties != null && vector4Properties.ContainsKey(key)) {
				return true;
			}
			else if (baseInfo != null) {
				return baseInfo.HasVector4Property(key);
			}
			return false;
		}

		private Vector4 GetVector4Property(int key)
		{
			return GetVector4Property(key, Vector4.zero);
		}

		private Vector4 GetVector4Property(int key, Vector4 defaultValue)
		{
			if (vector4Properties != null && vector4Properties.ContainsKey(key)) {
				return vector4Properties.Get(key);
			}
			else if (baseInfo != null) {
				return baseInfo.GetVector4Property(key, defaultValue);
			}
			return defaultValue;
		}
		
		private void SetVector4Property(int key, Vector4 value)
		{
			if (vector4Properties == null) {
				vector4Properties = EnumMap_Vector4.Create(Vector4Value._Size);
			}
			vector4Properties.Set(key, value);
		}

		public delegate float ZOffsetFunc(string s);
		/// <summary>
		/// Static and shared by all controls; while it is null, zOffsetId has no effect.
		/// </summary>
		public static ZOffsetFunc zOffsetFunc = null;
		private float GetZOffset()
		{
			if (zOffsetFunc != null) {
				// zOffsetId is itself inherited. When the function is set and an id is found, its
				// result replaces any stored zOffset, so setting zOffset then changes nothing this
				// getter returns.
				var zOffsetId = GetProperty(Value.zOffsetId, null);
				if (zOffsetId != null && zOffsetId.Length > 0) {
					return zOffsetFunc(zOffsetId);
				}
			}
			return GetFloatProperty(FloatValue.zOffset, 0);
		}
		
		private int GetIntProperty(int key, int defaultValue = 0)
		{
			// Same set-flag lookup as the float version, so an explicit 0 here stops inheritance
			// from the base.
			if (intProperties != null && intProperties.ContainsKey(key)) {
				return intProperties.Get(key);
			}
			else if (baseInfo != null) {
				return baseInfo.GetIntProperty(key, defaultValue);
			}
			return defaultValue;
		}

		private void SetIntProperty(int key, int value)
		{
			if (intProperties == null) {
				intProperties = EnumMap_Int.Create(IntValue._Size);
			}
			intProperties.Set(key, value);
		}

		private bool GetBoolProperty(int key, bool defaultValue = false)
		{
			// An explicit false here overrides a true on the base, because ContainsKey checks the
			// set flag, not the value.
			if (boolProperties != null && boolProperties.ContainsKey(key)) {
				return boolProperties.Get(key);
			}
			else if (baseInfo != null) {
				return baseInfo.GetBoolProperty(key, defaultValue);
			}
			return defaultValue;
		}
		
		private void SetBoolProperty(int key, bool value)
		{
			if (boolProperties == null) {
				boolProperties = EnumMap_Bool.Create(BoolValue._Size);
			}
			boolProperties.Set(key, value);
		}

	};
}
