namespace Priralin
{
	using UnityEngine;
	using System;
	using System.Linq;

	public class UIControl_DrawCall : UIControl_Container
	{
		private Material _uniqueMaterial;
		private GameObject _gameObject;
		private bool needsRebuild = true;
		private bool gameObjectPositionChanged = true;
		
		public static bool logRebuildEvents = false;
		private UIVEList<Vector3> _vertices = new UIVEList<Vector3>();
		private UIVEList<Vector2> _uvs = new UIVEList<Vector2>();
		private UIVEList<int> _triangles = new UIVEList<int>();
		private UIVEList<Color> _colors = new UIVEList<Color>();

		public override bool visible 
		{
			set
			{
				if(_visible != value)
				{
					_visible = value;
					GameObject gameObject = this.GetGameObject();
					if(gameObject != null)
						gameObject.SetActive(value);
					if(_visible)
						this.OnBecomeVisible();
				}
			}
		}
		
		public override Vector2 position 
		{
			set 
			{
				if(value.x != dimensions.x || value.y != dimensions.y)
				{
					Rect tmp = this.dimensions;
					tmp.x = value.x;
					tmp.y = value.y;
					this.dimensions = tmp;
					this.gameObjectPositionChanged = true;
				}
			}
		}
		
		public UITextureAtlas atlas
		{
			get 
			{
				if(this.info != null && this.info.atlasId != null)
					return UISystem.GetTextureAtlas(this.info.atlasId);
				else
				{
					// Try to find a parent that has one
					var drawCallParent = this.FindParent<UIControl_DrawCall>();
					if(drawCallParent != null)
						return drawCallParent.atlas;
					else
						Debug.LogError("At least one parent draw call must specify a texture atlas to use (drawcall id=" + this.info.id + ")");
				}
				return null;
			}
		}
		
		public Material sharedMaterial
		{
			get
			{
				GameObject gameObject = this.GetGameObject();
				if(gameObject != null)
				{
					var renderer = gameObject.GetComponent<MeshRenderer>();
					if(renderer != null)
						return renderer.sharedMaterial;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Gets the "unique" material owned by the drawcall. Accessing this property will cause the drawcall
		/// to clone it's shared material if it hasn't already done so. This should used instead of UnityEngine.MeshRenderer.material
		/// (which creates a copy of every mesh that is using the shared material, leaking lots of memory in the process)
		/// </summary>
		public Material uniqueMaterial
		{
			get
			{
				if(this._uniqueMaterial != null)
					return this._uniqueMaterial;
				
				Material material = this.sharedMaterial;
				GameObject gameObject =  this.GetGameObject();
				if(sharedMaterial == null || gameObject == null || gameObject.GetComponent<MeshRenderer>() == null)
				{
					Debug.LogError("Unable to create unique material");
					return null;
				}
				
					_uniqueMaterial = new Material(material);
					gameObject.GetComponent<MeshRenderer>().sharedMaterial = _uniqueMaterial;
				
				return _uniqueMaterial;
			}
		}
		
		
		public Texture2D texture 
		{ 
			get
			{
				Material material = this.sharedMaterial;
				if(material != null)
				{
					if(material.mainTexture != null)
					{
						Texture2D texture = material.mainTexture as Texture2D;
						if(texture != null)
						{
							return texture;
						}
						else
							Debug.LogError("Texture used in material " + material + " is not a 2D texture?");
					}
					else
						Debug.LogError("Material " + material + " is loaded but its texture is null. Has it been assigned?");
				}
				else
					Debug.LogError("Material for draw call id '" + this.id + "' is null");
					
				return null; // texture could not be found
			}
		}
	
		public void SetNeedsRebuild()
		{
			this.needsRebuild = true;
		}

		/// <summary>
		/// Callback executed when the draw call becomes visible.
		/// </summary>
		public override void OnBecomeVisible ()
		{
			if(this._gameObject != null && this._gameObject.animation != null && info.onBecomeVisibleAnim != null && info.onBecomeVisibleAnim.Length > 0)
			{
				var anims = info.onBecomeVisibleAnim.Split(new char[] { ',' } );
				for(int i = 0; i < anims.Length; i++)
					this._gameObject.animation.Play(anims[i]);
			}
		}

		/// <summary>
		/// Gets the material path (from any of the draw call's parents, or its own) that should be
		/// used to load the draw call's corresponding UnityEngine.Material.
		/// </summary>
		/// <returns>
		/// The material path if its found in any of the draw call's parents (or its own)
		/// </returns>
		private string GetMaterialPath()
		{
			string materialPath = null;
			UIControl_DrawCall iter = this;
			while(iter != null)
			{
				if(iter.info != null && iter.info.materialPath != null)
				{
					materialPath = iter.info.materialPath;
					break;
				}
				// move up tree
				UIControl_Container tmp = iter.parent;
				iter = null;
				while(tmp != null)
				{
					iter = tmp as UIControl_DrawCall;
					if(iter != null)
						break;
					tmp = tmp.parent;
				}
			}
			if(materialPath == null)
				Debug.LogError("Couldn't locate material path for draw call id=" + info.id);
			return materialPath;
		}
		
		
		/// <summary>
		/// Creates the material from the path retrieved by GetMaterialPath(). If info.customTexture exists,
		/// a copy of the (shared) material will be made and use the new texture for the mainTexture property.
		/// </summary>
		/// <returns>
		/// The newly created material.
		/// </returns>
		private Material CreateMaterial()
		{
			string materialPath = GetMaterialPath();
			
			Material mat = null;
			if(materialPath != null)
			{
				mat = UIMaterialCache.Get(materialPath);
			}
			
			if(mat != null && info.customTexture != null)
			{
				mat = _uniqueMaterial = new Material(mat);
				Texture2D loadedTexture = UnityEngine.Resources.Load("_GC/" + info.customTexture) as Texture2D;
				if(loadedTexture == null)
					loadedTexture = UnityEngine.Resources.Load(info.customTexture) as Texture2D;
				if(loadedTexture == null)
					Debug.LogError("Error loading texture " + info.customTexture);
				mat.mainTexture = loadedTexture;
			}
			if(info.forceShader != null)
			{
				Shader s = Shader.Find(info.forceShader);
				if(s != null)
				{
					if(mat != _uniqueMaterial)
						mat = _uniqueMaterial = new Material(mat);
					mat.shader = s;
				}
				else
					Debug.LogError("info.forceShader - couldn't find shader " + info.forceShader);
			}
			return mat;
		}
		

		/// <summary>
		/// Changes the shader of the draw call's shared material, but forces the drawcall to clone its shared
		/// material to avoid altering the shader on all other instances using that same material.
		/// </summary>
		/// <returns>
		/// <c>true</c> if shader was found.
		/// </returns>
		/// <param name='shaderName'>
		/// Name of the shader that will be used.
		/// </param>
		public bool ForceShader(string shaderName)
		{
			if(_gameObject == null || shaderName == null || shaderName.Length <= 0)
				return false; // no shader specified
			
			if(_gameObject.renderer.sharedMaterial.shader.name == shaderName)
				return true; // its already that shader
			
			Shader s = Shader.Find(shaderName);
			if(s == null)
			{
				Debug.LogError("Unable to find shader: " + shaderName);
				return false;
			}
			
			Material cloned = new Material(sharedMaterial);
			cloned.shader = s;

			if(this._uniqueMaterial != null)
				UnityEngine.GameObject.Destroy(this._uniqueMaterial);
			this._uniqueMaterial = cloned;
			this._gameObject.renderer.sharedMaterial = cloned;
			return true;
		}
		
		/// <summary>
		/// A draw call's render rect will be put relative to the nearest parent draw call
		/// </summary>
		/// <returns>
		/// The render rect.
		/// </returns>
		public override Rect ComputeRenderRect()
		{
			Rect ret = new Rect(dimensions);
			ret.x = ret.y = 0;
			return ret;
		}
		
		/// Gets the game object of the drawcall, which also implicitly creates it if it doesn't already exist.
		public GameObject GetGameObject()
		{
			if(this._gameObject == null)
				CreateGameObject();
			return this._gameObject;
		}
		
		/// <summary>
		/// This should only be used to determine if the GameObject has been created or not. To retrieve the GameObject
		/// after checking this property, call GetGameObject()
		/// </summary>
		/// <value>
		/// true if this instance has game object; otherwise, false.
		/// </value>
		public bool hasGameObject { get { return _gameObject != null; } }
		
		public override void OnRemove()
		{
			base.OnRemove();
			if(_uniqueMaterial != null)
				UnityEngine.GameObject.Destroy(_uniqueMaterial);
			if(_gameObject != null)
				GameObject.Destroy(_gameObject.GetComponent<MeshFilter>().mesh);
			GameObject.Destroy(_gameObject);
		}
		
		/// <summary>
		/// Creates the drawcall's corresponding GameObject
		/// </summary>
		public void CreateGameObject()
		{
			_gameObject = new GameObject();
			_gameObject.name = id != null ? id : GetType().ToString();
			_gameObject.AddComponent<MeshFilter>();
			
			MeshRenderer meshRenderer = _gameObject.AddComponent<MeshRenderer>();
			
			meshRenderer.renderer.sharedMaterial = CreateMaterial();
			
			GameObject bParent = FindBestParentGameObject();
			if(bParent != null)
				_gameObject.transform.parent = bParent.transform;
			else 
				Debug.LogError("Unable to find best parent for DrawCall");
		
			_gameObject.transform.localScale = Vector3.one;
			_gameObject.transform.localPosition = new Vector3(0,0,CalcZOffset());
			_gameObject.transform.localRotation = Quaternion.identity;
			
			if(info.onBecomeVisibleAnim != null && info.onBecomeVisibleAnim.Length > 0)
			{
				var anims = info.onBecomeVisibleAnim.Split(new char[] { ',' } );
				
				for(int i = 0; i < anims.Length; i++)
				{
					UnityEngine.Object o = UnityEngine.Resources.Load(anims[i]);
					
					if(o != null)
					{
						UnityEngine.AnimationClip ac = UnityEngine.Object.Instantiate(o) as UnityEngine.AnimationClip;
						if(ac != null)
						{
							if(_gameObject.animation == null)
								_gameObject.AddComponent<Animation>();
							_gameObject.animation.AddClip(ac, anims[i]);
							_gameObject.animation[anims[i]].layer = i;
						}
					}
					else
						UnityEngine.Debug.Log("Unable to load resource " + info.onBecomeVisibleAnim + " (onBecomeVisibleAnim)");
				}
				OnBecomeVisible();
			}
		}
		
		/// <summary>
		/// Forces the position of the game object to be updated. This should be called in cases where we want to position
		/// a drawcall, render it, and then reposition it without leaking to the rest of the UI. 
		/// </summary>
		public void ForceUpdateGameObjectPosition()
		{
			this.gameObjectPositionChanged = true;
			UpdateGameObjectPosition();
		}
		
		/// <summary>
		/// Updates the local position of the game object based on the ComputeGameObjectPosition() and the drawcall's z offset.
		/// </summary>
		private void UpdateGameObjectPosition()
		{
			if(gameObjectPositionChanged)
			{
				// Position game object
				GameObject gameObject = GetGameObject();
				if(gameObject != null)
				{
					Vector2 position = ComputeGameObjectPosition();
					gameObject.transform.localPosition = new Vector3(position.x,position.y,CalcZOffset());
				}
			
				gameObjectPositionChanged = false;
			}
		}
		
		/// <summary>
		/// Depending on whether the draw call needs a rebuild (and is visible), the draw call will handle its newly invalidated state.
		/// </summary>
		public override void Update ()
		{
			base.Update ();

			UpdateGameObjectPosition();

			if(this.needsRebuild)
				Rebuild();

			bool visible = BranchVisible();
			
			if(!visible && _gameObject != null && _gameObject.activeSelf == true)
			{
				_gameObject.SetActive(false);
			}
			else if(visible && _gameObject != null && _gameObject.activeSelf == false)
			{
				_gameObject.SetActive(true);
			}
			
			UpdateMaterial();
		}
		
		/// <summary>
		/// Goes up the parent hierarchy of <param>p</param> until a legitimate parent draw call is found.
		/// Applies a scale fix to <param>clippingRect</param> parameter, used to resize the scissor rectangle
		/// according to the scale of a parent that has been scaled up/down.
		/// </summary>
		/// <param name='clippingRect'>
		/// Reference to scissor rectangle.
		/// </param>
		/// <param name='p'>
		/// The parent of the draw call (or the parent's sibling, if any)
		/// </param>
		private static void ScaleHackFix(ref Rect clippingRect, UIControl p)
		{
			while(p != null)
			{
				UIControl_DrawCall drawCall = p as UIControl_DrawCall;
				if(drawCall != null && drawCall.GetGameObject().transform.localScale != Vector3.one)
				{
					// We found a drawcall that wasn't scaled by the expected amount...
					// calibrate csr to draw call's space
					Vector3 scale = drawCall.GetGameObject().transform.localScale;
					Vector2 vscale = new Vector2(scale.x, scale.y);
					Vector2 position = drawCall.globalPosition;
					
					// Ugly... ToVector2() does not guarantee a Vector2, hence the awkward cast. Be more strict in casts?
					Vector2 lowerLeft = new Vector3(clippingRect.x, clippingRect.y);
					Vector2 upperRight = new Vector3(clippingRect.xMax, clippingRect.yMax);
					
					lowerLeft =  position + (lowerLeft - position) * vscale.x;
					upperRight =  position + (upperRight - position) * vscale.x;
					
					clippingRect.x = lowerLeft.x;
					clippingRect.y = lowerLeft.y;
					clippingRect.xMax = upperRight.x;
					clippingRect.yMax = upperRight.y;
					break;
				}
				p = p.parent;
			}
		}

		private bool IsClippingEnabled()
		{
			UIControl p = this;
			do
			{
				if(p.info.enableClipping)
					return true;
				p = p.parent;
			} while(p != null);
			return false;
		}
		

		/// <summary>
		/// Updates the drawcall's (unique) material in order to make the pixel shader clip pixels outside the rectangle defined
		/// by its mainTextureScale and mainTextureOffset
		/// </summary>
		private void UpdateMaterial()
		{
			Rect csr = new Rect(0,0,0,0);
			if(IsClippingEnabled() && ComputeClippingRect(out csr))
			{
				ScaleHackFix(ref csr, this);
				Material material = uniqueMaterial; // only clone the material if need be.
				if(material != null)
				{
					if(csr.height * csr.width > 0)
					{
						float x = 2 * ((csr.x / (float)Screen.width)) - 1;
						float y = 2 * ((csr.y / (float)Screen.height)) - 1;
						float xt = 2 * (((csr.x + csr.width) / (float)Screen.width)) - 1;
						float yt = 2 * (((csr.y + csr.height) / (float)Screen.height)) - 1;
						material.mainTextureScale = new Vector2(x,y);
						material.mainTextureOffset = new Vector2(xt,yt);
					}
					else
					{
						material.mainTextureOffset = new Vector2(0,0);
						material.mainTextureScale = new Vector2(1000000,1000000);
					}
				}
			}
		}
		
		private void Rebuild()
		{
			if(logRebuildEvents)
				Debug.Log("Building UI mesh. Drawcall=" + info.id);
			
			_vertices.Clear();
			_uvs.Clear();
			_triangles.Clear();
			_colors.Clear();
			
			DrawCallVisitor visitor = new DrawCallVisitor(texture, _vertices, _uvs, _triangles, _colors);
			
			for(int i = 0; i < children.Count; i++)
			{
				var obj = children[i];
				if(obj != null)
					obj.Accept(visitor); // this MAY change needsRebuild to true, but gets reset after building on next cycle (see Update())
			}
			
			Mesh renderMesh = _gameObject.GetComponent<MeshFilter>().mesh;
			renderMesh.Clear();
			renderMesh.vertices = _vertices.ToArray();
			renderMesh.uv = _uvs.ToArray();
			renderMesh.triangles = _triangles.ToArray();
			renderMesh.colors = _colors.ToArray();		
			renderMesh.RecalculateBounds();
			needsRebuild = false;
		}
		
		public override void Redimension ()
		{
			base.Redimension ();
			
			this.gameObjectPositionChanged = true;
		}
		
		public override void Reposition ()
		{
			base.Reposition ();
			this.gameObjectPositionChanged = true;
		}
		
		private class DrawCallVisitor : UIControlVisitor
		{
			private Texture2D texture;
			UIVEList<Vector3> vertices;
			UIVEList<Vector2> uvs;
			UIVEList<int> triangles;
			UIVEList<Color> colors;
			
			public DrawCallVisitor(Texture2D texture, UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, UIVEList<int> triangles, UIVEList<Color> colors)
			{
				if(texture == null)Debug.LogError("texture is null!");
				this.texture = texture;
				this.vertices = vertices;
				this.uvs = uvs;
				this.triangles = triangles;
				this.colors = colors;
			}
			
			public VisitResult Visit(UIControl control, int depth)
			{
				if(!control.visible || control is UIControl_DrawCall)
					return VisitResult.SkipBranch;
				if(control is UIControl_Drawable)
				{
					var drawable = control as UIControl_Drawable;
					if(drawable.visible)
						drawable.Draw(texture, vertices, uvs, triangles, colors);
				}
				return VisitResult.Continue;
			}
		}

		public bool AttachAnimation(string resourcePath)
		{
			GameObject gameObject = GetGameObject();
			if(gameObject != null)
			{
				AnimationClip anim = UnityEngine.Resources.Load(resourcePath) as AnimationClip;
				if(anim != null)
				{
					anim.wrapMode = WrapMode.ClampForever;
					gameObject.AddComponent<Animation>();
					gameObject.animation.AddClip(anim, resourcePath);
					gameObject.animation.playAutomatically = true;
					gameObject.animation.enabled = true;
					gameObject.animation[resourcePath].wrapMode = WrapMode.ClampForever;
					gameObject.animation.Play(resourcePath);
					return true;
				}
				else
					Debug.LogError("Unable to load animation " + resourcePath);
			}
			else
				Debug.LogError("Couldn't find drawcall!");
			return false;
		}
	} // class UIControl_DrawCall
} // namespace
