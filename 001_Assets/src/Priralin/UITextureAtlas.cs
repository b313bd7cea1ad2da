using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using LitJson;

namespace Priralin
{

	public class UISprite
	{
		/**
		 * The GUID of the texture from which this UISprite is derived
		 */
		public string textureGUID;

	    /**
	     * Fields serialised for UITextureAtlas serialisation/deserialisation
		 */
		public string id;				// Unique id (within the lifetime of a process) for this UISprite
	    public string tags;				// Optional custom tags (comma separated list)
	    public int durationFrames;		// Optional duration in frames
		public string audioClipId;		// Optional attached audio clip if sprite animation
	    public UISpriteGeometryData geometryData;	// Optional geometry data

		/**
		 * Offsets for the sprite (all as proportions of the sprite dimensions)
		 */
		private float _xOffset;
		private float _yOffset;
	
		private float _zOrder;

		private float _minx;
		private float _miny;
		private float _maxx;
		private float _maxy;

		private float _leftBorder;
		private float _topBorder;
		private float _bottomBorder;
		private float _rightBorder;

		public class UITextureBorders
		{
			public float top;
			public float bottom;
			public float left;
			public float right;

			public UITextureBorders(float left, float right, float top, float bottom)
			{
				this.left   = left;
				this.right  = right;
				this.top    = top;
				this.bottom = bottom;
			}
	
		}

		/**
		 * Fields only used in the Unity Editor environment until they are euther updated or deprecated. 
		 */
		public int originalWidth;
		public int originalHeight;
		public bool autoCrop;
		public bool relativeCentre;

		public double xOffset
		{
			set{ this._xOffset = (float)value; }
			get{ return this._xOffset; }
		}
		public double yOffset
		{
			set{ this._yOffset = (float)value; }
			get{ return this._yOffset; }
		}
		public double zOrder
		{
			set{ this._zOrder = (float)value; }
			get{ return this._zOrder; }
		}
		public float GetXOffset(){ return this._xOffset; }
		public float GetYOffset(){ return this._yOffset; }
		public float GetZOrder() { return this._zOrder; }
		public void SetXOffset(float f){ this._xOffset = f; }
		public void SetYOffset(float f){ this._yOffset = f; }
		public void SetZOrder(float f){ this._zOrder = f; }

		/**
		 * The dimensions of the sprite in texture space are exposed as min and max coordinates in each dimension. 
		 * They may also be accessed as a Rect struct using GetUVs(). 
		 */
		public double minx { 
			set { this._minx = (float)value; }
			get { return this._minx; }
		}
		public double miny { 
			set { this._miny = (float)value; }
			get { return this._miny; }
		}
		public double maxx { 
			set { this._maxx = (float)value; }
			get { return this._maxx; }
		}
		public double maxy { 
			set { this._maxy = (float)value; }
			get { return this._maxy; }
		}

		public double leftBorder {
			set { this._leftBorder = (float)value; }
			get { return this._leftBorder; }
		}
		public double rightBorder {
			set { this._rightBorder = (float)value; }
			get { return this._rightBorder; }
		}
		public double topBorder {
			set { this._topBorder = (float)value; }
			get { return this._topBorder; }
		}
		public double bottomBorder {
			set { this._bottomBorder = (float)value; }
			get { return this._bottomBorder; }
		}

		public UITextureBorders GetBorders()
		{
			return new UITextureBorders(this._leftBorder, this._rightBorder, this._topBorder, this._bottomBorder);
		}

		public Rect GetUVs()
		{
			return new Rect(this._minx, this._miny, this._maxx - this._minx, this._maxy - this._miny);
		}

	}

	public class UITextureAtlas
	{
		/**
		 * Fields serialised for UITextureAtlas serialisation/deserialisation
		 */
		public string textureGUID;		// The GUID of the source texture
		public string texturePath;		// An arbitrary path to the texture
		public UISprite[] sprites;		// The list of sprites contained in the texture atlas
		public int paddingPixels = 1;	// The number of transparent pixels around each icon

	    /**
	     * Fields holding texture atlas metadata serialised as JSON
	     */
	    public string metadata;

		/**
		 * Address lookup of sprites by reference id
		 */
		private Dictionary<string, UISprite> spriteLookup;
	    
	    /**
	     * Basic constructor
	     */
	    public UITextureAtlas() {}
	
		/**
		 * Deserialise a UITextureAtlas from a JSON string
		 */
		public static UITextureAtlas CreateFromJson(string jsonData)
		{
			UITextureAtlas textureAtlas = null;
			if (jsonData != null)
			{
				try
				{
					textureAtlas = JsonMapper.ToObject<UITextureAtlas>(jsonData);
				}
				catch (System.Exception e)
				{
					Debug.LogError("Unable to parse texture atlas: " + e.Message);
				}
			}

			return textureAtlas;
		}

		public string ToJson()
	    {
	        return JsonMapper.ToJson(this, true);
	    }

		public string textureResourcePath
		{
			// Returns the resource path of the image
			get
			{
				if (this.texturePath != null)
				{
					string markerResources = "/Resources/";
	
					int lastMarkerPos = texturePath.IndexOf(markerResources);
					if (lastMarkerPos != -1)
					{
		                string resourceFile = texturePath.Substring(lastMarkerPos + markerResources.Length);
		                lastMarkerPos = resourceFile.LastIndexOf(".");
		                if (lastMarkerPos != -1)
						{
							resourceFile = resourceFile.Substring(0, lastMarkerPos);
						}
	    	            return resourceFile;
					}
				}
	
				// Not found or error
				return null;
			}
		}

		/**
		 * Find the named sprite (by id) in this UITextureAtlas file and return it. 
		 * Fast lookup.
		 */
		public UISprite FindSprite(string spriteId)
		{
			if (this.spriteLookup != null)
			{
				if (spriteId != null && spriteId.Length > 0 && this.spriteLookup.ContainsKey(spriteId))
				{
					return this.spriteLookup[spriteId];
				}
				return null;
			}
			else
			{
				lock (this.sprites)
				{
					if (this.spriteLookup == null)
					{
						Dictionary<string, UISprite> lookup = new Dictionary<string, UISprite>();
						for (int i=0; i<this.sprites.Length; i++)
						{
							if (this.sprites[i] != null && this.sprites[i].id != null && this.sprites[i].id.Length > 0)
							{
								lookup[this.sprites[i].id] = this.sprites[i];
							}
						}
						this.spriteLookup = lookup;
					}
				}
				return FindSprite(spriteId);
			}
		}

		/**
		 * Find the sprite for the given id and return its UITextureBorders. 
		 * Returns true/false whether the sprite was found (straightforward lookup on the sprite's arbitrary id)
		 */
		public bool GetBorders(string spriteId, ref UISprite.UITextureBorders borders)
		{
			UISprite sprite = this.FindSprite(spriteId);
			if (sprite != null)
			{
				borders = sprite.GetBorders();
				return true;
			}
			return false;
		}

		/**
		 * Load the texture from the resource referenced by texturePath. (Wrapper for the Unity Resources.Load method)
		 */
		public Texture2D LoadTexture()
		{
			string resourcePath = textureResourcePath;
			if (resourcePath != null)
			{
				return Resources.Load(resourcePath) as Texture2D;
			}
			Debug.LogError("Unable to load Texture Atlas texture");
			return null;
		}

		/** 
		 * Get the uv coordinates of the given sprite using its id. 
		 * Returns false and UVs unmodified if not found. 
		 * Returns true if the UVs (in the uvs parameter) were modified. 
		 */
		public bool GetUVs(string spriteId, ref Rect uvs)
		{
			UISprite sprite = this.FindSprite(spriteId);
			if (sprite != null)
			{
				uvs = sprite.GetUVs();
				return true;
			}

			return false;
		}



		/**
		 * Create an instance from JSON in a text resource
		 */
		public static UITextureAtlas CreateFromResourcePath(string textResourcePath)
		{
			if (textResourcePath != null)
			{
				if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
				{
					TextAsset textAsset = Resources.Load(textResourcePath) as TextAsset;
					if (textAsset != null)
					{
						return UITextureAtlas.CreateFromJson(textAsset.text);
					}
				}
				else
				{
					string fullPath = Application.dataPath + "/Resources/" + textResourcePath + ".txt";
					UITextureAtlas textureAtlas = UITextureAtlas.ReadFromDirectPath(fullPath);
					if (textureAtlas != null)
					{
						return textureAtlas;
					}

				}
			}

			Debug.LogError("Unable to load texture atlas " + textResourcePath);
			return null;
		}

		/**
		 * Create an instance from JSON file
		 */
		public static UITextureAtlas ReadFromDirectPath(string fullPath)
		{
			try
			{
				string jsonContents = null;
				
				byte[] data = File.ReadAllBytes(fullPath);
				if (data != null)
				{
					jsonContents = System.Text.Encoding.UTF8.GetString(data);
				}
				
				if (jsonContents != null)
				{
					return UITextureAtlas.CreateFromJson(jsonContents);
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("Unable to read file: " + fullPath + "\nStacktrace: " + e.StackTrace);
			}
			return null;
		}
	
	}

}
