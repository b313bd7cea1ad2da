using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Priralin;

public class UIControlHandler_AttachAnimation : UIControlHandler
{
	string animResourcePath;
	public UIControlHandler_AttachAnimation (string animResourcePath)	{
		this.animResourcePath = animResourcePath;
	}
	
	public override bool Update()
	{
		UIControl_DrawCall draw = owner as UIControl_DrawCall;
		if( draw != null )
		{
			draw.AttachAnimation( animResourcePath );
			return false;
		}
		
		return true;
	}
}

namespace Priralin
{
	public class UIControlHandler
	{
		public UIControl owner;
		
		public UIControlHandler(){}
		//return false to remove yourself from the handler list for this control
		public virtual bool Update()	{	return true;}
		public virtual void OnClick()	{}
		public virtual void OnRemove() {}
	}

	public class UIControl
	{
		public UIControlInfo info;
		private bool infoUnique = false;

		public UIControl_Container parent;
		
		protected bool _visible = true;
		protected Rect _dimensions = new Rect( 0,0,0,0 );
		
		protected List<UIControlHandler> handlers;
		
		protected List<UIControlHandler> handlerRemoveList; //for when we remove handlers
		
		//shortcut
		public string id { get { return info.id; } }

		public virtual bool visible
		{
			get{ return _visible; }
			set
			{
				if( _visible != value )
				{
					_visible = value;
					DrawCallChanged();
					
					if( _visible )
					{
						OnBecomeVisible();
					}
					
				}
			}
		}
		
		
		public virtual Rect dimensions
		{
			get{ return _dimensions; }
			set
			{
				_dimensions = value;
			}
		}

		public float width { 
			get{ return dimensions.width; } 
			set{ Rect r = dimensions; r.width = value; dimensions = r;}
		}

		public float height{ 
			get{ return dimensions.height; } 
			set{ Rect r = dimensions; r.height = value; dimensions = r;}
		}
		
		public virtual Vector2 position
		{
			get
			{
				return new Vector2( dimensions.x, dimensions.y );
			}
			set
			{
				Rect dim = dimensions;
				dim.x = value.x;
				dim.y = value.y;
				dimensions = dim;
				DrawCallChanged();
			}
		}
		
		public virtual Vector2 globalPosition
		{
		get
			{
				Vector2 pos = Vector2.zero;
				UIControl c = this;
				while( c != null )
				{
					pos += c.position;
					c = c.parent;
				}
				
				return pos;
			}
		}
		
		public UIControlInfo MakeInfoUnique()
		{
			if( !infoUnique )
			{
				UIControlInfo newInfo = new UIControlInfo();
				newInfo.baseInfo = info;
				info = newInfo;
				infoUnique = true;
				}
			return info;
		}


		public bool BranchVisible()
		{
			UIControl c = this;
			while(c != null )
			{
				if( !c.visible )
				{
					return false;
				}
				
				c = c.parent;
			}
			
			return true;
		}

		public void DrawCallChanged()
		{
			UIControl_DrawCall draw = FindDrawCall();
			if( draw != null )
			{
				draw.SetNeedsRebuild();
			}
		}

		//Update
		//only used for extra effects, control effects et al
		
		public virtual void Update()
		{
			UpdateInteractionPriority();

			if( handlers != null )
			{
				for( int i = 0; i < handlers.Count; i++ )
				{
					UIControlHandler h = handlers[i];
					if( handlerRemoveList != null && handlerRemoveList.Contains( h ) ) {	continue; }
					
					if( !h.Update() )
					{
						AddToHandlerRemoveList( h );
					}	
				}
			}
			
			if( handlerRemoveList != null )
			{
				ProcessHandlerRemoveList();
			}
		}
		
		private void AddToHandlerRemoveList( UIControlHandler h )
		{
			if( handlerRemoveList == null )
			{
				handlerRemoveList = new List<UIControlHandler>();
			}
			handlerRemoveList.Add( h );
		}
		
		private void ProcessHandlerRemoveList()
		{
			if( handlerRemoveList != null )
			{
				if( handlers != null )
				{
					for( int i = 0; i < handlerRemoveList.Count; i++ )
					{
						UIControlHandler h = handlerRemoveList[i];
						h.OnRemove();
						handlers.Remove( h );
					}
				}
				handlerRemoveList = null;
			}
		}
		
		public UIControlHandler AddHandler( UIControlHandler h )
		{
			if( handlers == null )
			{
				handlers = new List<UIControlHandler>();
			}
			
			h.owner = this;
			handlers.Add( h );
			return h;
		}
		
		
		public T AddHandler<T>() where T : UIControlHandler
		{
			Type t = typeof(T);
			if( t != null  )
			{
				
				T h = CreateHandler( t ) as T;
				if( h != null )
				{
					return AddHandler( h ) as T;
					
				}
			}
			return null;
		}

		
		public void RemoveAllHandlers()
		{
			if( handlers != null )
			{
				for( int i = 0; i < handlers.Count; i++ )
				{
					handlers[i].OnRemove();
				}
				handlers = null;
			}
		}
		
		
		public void RemoveHandlersOfType<T>() where T : UIControlHandler
		{
			if ( handlers != null )
			{
				for( int i = 0; handlers != null && i < handlers.Count; i++ )
				{
					if( handlers[i] is T )
					{
						AddToHandlerRemoveList( handlers[i] );
					}
				}
			}
		}
		
		public virtual T FindHandler<T>() where T: UIControlHandler
		{
			if( handlers != null )
			{
				for( int i = 0; handlers != null && i < handlers.Count; i++ )
				{
					UIControlHandler h = handlers[i];
					
					if( handlerRemoveList != null && handlerRemoveList.Contains( h ) ) { continue; }

					T thisH = h as T;
					if( thisH != null )
					{
						return thisH;
					}
				}
			}
			
			return null;
		}
		
		public virtual void OnBecomeVisible()
		{
		}
		
		//layout code
		public Rect ComputeScreenRect()
		{
			if( parent == null )
			{
				return dimensions;
			}
			
			Rect rr = parent.ComputeScreenRect();
			return new Rect( rr.x + dimensions.x, rr.y + dimensions.y, dimensions.width, dimensions.height );
		}

	
		public virtual Rect ComputeRenderRect()
		{
			if( parent == null )
			{
				return dimensions;
			}
			
			Rect rr = parent.ComputeRenderRect();
			return new Rect( rr.x + dimensions.x, rr.y + dimensions.y, dimensions.width, dimensions.height );
		}
		
		//the screen rect that the ancestors with clipChildren leave visible; false when no ancestor clips
		public bool ComputeClippingRect( out Rect r )
		{
			r = new Rect( 0,0,0,0 );
			bool clipped = false;
			for( UIControl c = parent; c != null; c = c.parent )
			{
				if( c.info != null && c.info.clipChildren )
				{
					Rect cr = c.ComputeScreenRect();
					if( clipped )
					{
						float x = Mathf.Max( r.x, cr.x );
						float y = Mathf.Max( r.y, cr.y );
						cr = new Rect( x, y, Mathf.Max( 0, Mathf.Min( r.xMax, cr.xMax ) - x ), Mathf.Max( 0, Mathf.Min( r.yMax, cr.yMax ) - y ) );
					}
					r = cr;
					clipped = true;
				}
			}
			return clipped;
		}
		
		static protected bool ReadEncodedDimension( string encodedDimension, Rect parentDimension, bool defaultsToWidth, ref float outSize )
		{
			if( encodedDimension == null || encodedDimension.Length == 0 ) { return false; }
			
			if( encodedDimension.Contains( "%s" ) )
			{
				//Size percentage for side units
				string comp = encodedDimension.Substring( 0, encodedDimension.IndexOf( "%s" ) );
				if( float.TryParse( comp, NumberStyles.Float, CultureInfo.InvariantCulture, out outSize ) )
				{
					//The largest of the device screen dimensions
					if( encodedDimension.Contains( "l" ) )
					{
						int longestSide = Screen.width > Screen.height ? Screen.width : Screen.height;
						outSize = outSize * ( longestSide / 100f );
						return true;
					}
					//The smallest of the device screen dimensions
					else if( encodedDimension.Contains( "%ss" ) )
					{
						int smallestSide = Screen.width < Screen.height ? Screen.width : Screen.height;
						outSize = outSize * ( smallestSide / 100f );
						return true;
					}
						//Width of the screen
					else if( encodedDimension.Contains( "w" ) || defaultsToWidth )
					{
						if( !encodedDimension.Contains( "h" ) )
						{
							outSize = outSize * ( Screen.width / 100f );
							return true;
						}
					}
					
					//Height of the screen
					if( encodedDimension.Contains( "h" ) || !defaultsToWidth )
					{
						outSize = outSize * ( Screen.height / 100f );
						return true;
					}
				}
				
			}
			else if( encodedDimension.Contains( "%" ) )
			{
				if( parentDimension.width == -1 || parentDimension.height == -1 )
				{
					return false;
				}
				
				//Percentage for this unit's widths
				string comp = encodedDimension.Substring( 0, encodedDimension.IndexOf( "%" ) );
				if( float.TryParse( comp, NumberStyles.Float, CultureInfo.InvariantCulture, out outSize ) )
				{

					
					//Width of the parent
					if( encodedDimension.Contains( "w" ) || defaultsToWidth )
					{
						if( !encodedDimension.Contains( "h" ) )
						{
							outSize = outSize * ( parentDimension.width / 100f );
							return true;
						}
					}
					
					//Height of the parent
					if( encodedDimension.Contains( "h" ) || !defaultsToWidth ) {
						outSize = outSize * ( parentDimension.height / 100f );
						return true;
					}
				}
			}
			else if( float.TryParse( encodedDimension, NumberStyles.Float, CultureInfo.InvariantCulture, out outSize ) )
			{
				//Just a straight number. Most units are in pixels
				return true;
			}
			
			return false;
		}
		
		protected void SetDimensionsFromInfo( UIControlInfo info, bool defaultToMax = true )
		{
			bool anyDimensionsSet = false;
			
			Rect rect = dimensions;
			float outSize = 0;
			float deduction = 0;
			
			Rect parentDimensions = parent != null ? parent.dimensions : new Rect( 0, 0, -1, -1 );
			
			string widthEncoded = info.width;
			string heightEncoded = info.height;
			
			if( defaultToMax )
			{
				if( widthEncoded == null || widthEncoded == string.Empty )
				{
					widthEncoded = "100%";
				}
			}
			if( defaultToMax )
			{
				if( heightEncoded == null || heightEncoded == string.Empty )
				{
					heightEncoded = "100%";
				}
			}
			
			if( ReadEncodedDimension( widthEncoded, parentDimensions, true, ref outSize ) )
			{
				rect.width= outSize;
				anyDimensionsSet = true;
			}
			
			if( ReadEncodedDimension( heightEncoded, parentDimensions, false, ref outSize ) )
			{
				rect.height = outSize;
				anyDimensionsSet = true;
			}
			
			if( info.heightDeduction != null && ReadEncodedDimension( info.heightDeduction, parentDimensions, false, ref deduction ) ) 
			{
				rect.height -= deduction;
				anyDimensionsSet = true;
			}
			
			if( info.widthDeduction != null && ReadEncodedDimension( info.widthDeduction, parentDimensions, true, ref deduction ) ) 
			{
				rect.width -= deduction;
				anyDimensionsSet = true;
			}
			
			if( anyDimensionsSet )
			{
				dimensions = rect;
			}
			
			//clamping dimensions after default width and height are determined and restrictions are determined.
			dimensions = ConstrainToMinMaxDimensions( dimensions, parentDimensions );
		}


		//Used to constrain the width and height to the minwidth/height, maxwidth/height.
		private Rect ConstrainToMinMaxDimensions( Rect r, Rect parentDimensions )
		{
			
			//the variable that holds the outsize when determining the restraints.
			float outSize = 0;
			
			//checking if min height is not null and read encoded dimensions.
			if(info.minHeight != null && ReadEncodedDimension(info.minHeight, parentDimensions, false, ref outSize))
			{

				//if preserve aspect is true, the dimension maintains its aspect ratio.
				if(info.preserveAspect == true)
				{
					
					float oldHeight = r.height;

					r.height = Mathf.Max(outSize, r.height);

					if(r.height > oldHeight)
					{
						//determines a distance that needs to be increased from the declared height to meet the newly determined dimension
						float distance = r.height/oldHeight;

						//preserves the aspect by manipulating the width
						r.width = r.width * distance;
					}
					
				}
	
				//if preserve aspect is not true, height is raised to min height
				else
					r.height = Mathf.Max(outSize, r.height);
			}
			
			//checks to see if mininum width is not null and read encoded dimenions
			if(info.minWidth != null && ReadEncodedDimension(info.minWidth, parentDimensions, true, ref outSize))
			{
				//if preserve aspect is true, then maintains its aspect ratio 
				if(info.preserveAspect == true)
				{
					
					float oldWidth = r.width;
					r.width = Mathf.Max(outSize, r.width);

					if(r.width > oldWidth)
					{
						//determines the distance increased in the width dimension
						float distance = r.width/oldWidth;

						//uses the width to preserve the aspect
						r.height = r.height * distance;
					}
				}
				
				else
					r.width = Mathf.Max(outSize, r.width);

			}
			
			//checks to see if maximum height is not null and read encoded dimensions
			if(info.maxHeight != null && ReadEncodedDimension(info.maxHeight, parentDimensions, false, ref outSize))
			{

				//if preserve aspect is true, then maintains its aspect ratio 
				if(info.preserveAspect == true)
				{
					float oldHeight = r.height;
					r.height = Mathf.Min(outSize,r.height);

					if(r.height < oldHeight)
					{
						//determines the distance decreased in the height dimension
						float distance = r.height/oldHeight;
					
						//uses the height to preserve the aspect
						r.width = r.width * distance;

					}
				}
				else
					r.height = Mathf.Min(outSize,r.height);
				
			}
			
			//checks to see if maximum width is not null and read encoded dimensions
			if(info.maxWidth != null && ReadEncodedDimension(info.maxWidth, parentDimensions, true, ref outSize))
			{
				//maintains aspect ratio if preserve aspect is true
				if(info.preserveAspect == true)
				{
					float oldWidth = r.width;
					r.width = Mathf.Min(outSize, r.width);

					if(r.width < oldWidth)
					{
						
						//determines the distance decreased in the width dimension
						float distance = r.width/oldWidth;
						
						//uses the width to preserve the aspect by changing the height
						r.height = r.height * distance;
					}
				}
					
				else
					r.width = Mathf.Min(outSize, r.width);
			}
			
			return r;
		}
		
		
		private Vector2 CalcAlignedPosition()
		{
			
			Vector2 pos = Vector2.zero;
			if( parent != null )
			{
				UIAlignment align = GetAlignment();

					/* Align element along X axis */
				if( align == UIAlignment.top || align == UIAlignment.center || align == UIAlignment.bottom )
				{
					pos.x = ( parent.width - width ) / 2;
				}
				else if( align == UIAlignment.centerRight || align == UIAlignment.topRight || align == UIAlignment.bottomRight )
				{
					pos.x = parent.width - width;
				}	

					/* Align element along Y axis */
				if( align == UIAlignment.center || align == UIAlignment.centerLeft || align == UIAlignment.centerRight )
				{
					pos.y = ( parent.height - height ) / 2;
				}
				else if( align == UIAlignment.bottom || align == UIAlignment.bottomLeft || align == UIAlignment.bottomRight )
				{
					pos.y = parent.height - height;
				}	
			}
			return pos;
		}
		
		private Vector2 CalcPositionFromEncodedString( string s )
		{
			float x=0;
			float y=0;
				
			//comma separated offsets
			if( s.Contains( "," ) )
			{		
				Rect pRect;
				if( parent != null ) {
					pRect = parent.dimensions;
				}

				else{
					pRect = new Rect(0, 0, 0, 0);
				}
					
				ReadEncodedDimension( s.Substring( 0, s.IndexOf(",")), pRect, true, ref x );					
				ReadEncodedDimension( s.Substring( s.IndexOf(",")+1 ), pRect, false, ref y );
			}
			
			return new Vector2( x, y );
		}
		
		public void SetPositionFromInfo( UIControlInfo info )
		{
			string offset = info.offset;
			if( offset == null || offset == string.Empty )
			{
				offset = "0,0";
			}
			
			//align with parent
			if( GetAlignment() != UIAlignment.none )
			{
				Vector2 pos = Vector2.zero;
				pos = CalcAlignedPosition();		
				pos += CalcPositionFromEncodedString( offset );
				position = pos;
			}
			//just use the encoded offset
			else
			{
				position = CalcPositionFromEncodedString( offset );
			}
		}
		
		
		protected UIControl_DrawCall FindDrawCall()
		{
			//if this is a draw call, return self
			UIControl_DrawCall draw = this as UIControl_DrawCall;
			if( draw != null )
			{
				return draw;
			}

			//search upward for draw call
			return FindParent<UIControl_DrawCall>();
		}

		//search upward for the nearest parent of a given type
		public T FindParent<T>( string id = null ) where T : UIControl
		{
			UIControl c = parent;
			
			while( c != null )
			{
				if( c is T  ) {
					if( id == null || id == c.id )
					{
						return c as T;
					}
				}
				c = c.parent;
			}
			
			return null;
		}
	
		public virtual void DoPreserveAspect()
		{
		}

		/* Force this control to update its size/positioning.
		 * Used when the surrounding layout has changed */	
		public virtual void Redimension()
		{
			if( info != null )
			{
				SetDimensionsFromInfo( info );

				if( info.preserveAspect )
				{
					DoPreserveAspect();
				}
			}
		}

		/* Force this control to update its relative positioning in its parent.
		 * Used when the surrounding layout has changed */			
		public virtual void Reposition()
		{
			if( info != null )
			{
				SetPositionFromInfo( info );
			}
			else
			{
				Debug.Log( "Control " + GetType() + " has null info" );
			}
		}
		
		//tell me to pack my kids to fit their dimensions
		public virtual void Pack()
		{
		}
		
		protected void KeepWithinView()
		{
			Rect rect = ComputeScreenRect();
			
			Vector2 diff = Vector2.zero;
			
			/* Following is written to literal specifications, even though it can be heavily optimized. 
			 * Should worry about optimization if noticeable performance issues come up */
			if( rect.x < 0 )
			{
				diff.x = -rect.x;
			}
			
			if( rect.y < 0 )
			{
				diff.y = -rect.y;
			}
			
			if( rect.xMax > Screen.width )
			{
				diff.x = -( rect.xMax - Screen.width );
			}
			
			if( rect.yMax > Screen.height )
			{
				diff.y = -( rect.yMax - Screen.height );
			}
			
			if( diff.sqrMagnitude > .001f )
			{
				position += diff;
			}
		}

		//reposition and squish everything into a single layout
		public void Realign()
		{
			Redimension();
			Reposition();
			Pack();
		}
		
		private UIAlignment GetAlignment()
		{
			if (info.align == null) {
				return UIAlignment.topLeft;
			}
			return UIAlignment.FromString( info.align );
		}
		
		public virtual void Init( UIControlInfo info )
		{
			this.info = info;
			
			RemoveAllHandlers();
			string allHandlers = info.allHandlers;
			if( allHandlers != null && allHandlers.Length > 0 )
			{
				string[] handlers = allHandlers.Split( ',' );
				for( int i = 0; handlers != null && i < handlers.Length; i++ )
				{
					String type = handlers[i].Trim();
					UIControlHandler h = CreateHandler( type );
					if( h != null )
					{
						AddHandler( h );
					}
				}
			}
		}
		
		private static Dictionary<string, Type> CreateHandler_cache = new Dictionary<string, Type>();
		/* Instantiates a handler instance, given the fully qualified namespace.class path of the Handler class */
		private UIControlHandler CreateHandler( String typeName )
		{
			Type t = null;
	
			if( CreateHandler_cache.ContainsKey( typeName ) )
			{
				t = CreateHandler_cache[typeName];
			}
			else
			{
				t = Type.GetType( typeName );
				
				if( t == null )
				{
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					for( int i = 0; assemblies != null && i < assemblies.Length; i++ )
					{
						string qualifiedName = typeName + "," + assemblies[i].GetName();
						t = Type.GetType( qualifiedName );
						if( t != null ) { break; }
					}
				
					if( t == null )
					{
						Debug.LogError( "Could not find type " + typeName );	
						return null;
					}
				}
			
				if( t != null )
				{
					CreateHandler_cache.Add( typeName, t );
				}
			}
	
			return CreateHandler( t );
		}
		
		private UIControlHandler CreateHandler( Type type )
		{
			ConstructorInfo constructorInfo = type.GetConstructor( Type.EmptyTypes );
			
			if( constructorInfo == null )
			{
				Debug.LogError( "Type " + type.Name + " doesn't have a default contructor" );
				return null;
			}
	
			object o = constructorInfo.Invoke( null );
			if( o == null )
			{
				Debug.LogError( "Failed to create instance of " + type.Name + ". Does it have a default constructor?" );
				return null;
			}
			
			if( !( o is UIControlHandler ) )
			{
				Debug.LogError( type.Name + " does not inherit from UIControlHandler!" );
				return null;		
			}
			
			return o as UIControlHandler;

		}
		
		public virtual void OnAdd()
		{		
		}

		public virtual void OnRemove()	
		{	
			if( handlers != null )
			{
				for( int i = 0; i < handlers.Count; i++ )
				{
					handlers[i].OnRemove();	
				}
			}
		}

	
		protected static int __toStringTabs = 0;
		public override string ToString()
		{
			string s = this.GetType().ToString();
			string strippedString = "Priralin.UIControl_";
			if( s.Contains( strippedString ) ) {
				s = s.Substring( strippedString.Length );
			}
			
			string str = null;
			if( id != null )
			{
				str = string.Format( "{0} ({1})\n", id == null ? "none" : id, s );
			}

			else{
				str = s + "\n";
			}
			
			for (int i = 0; i < __toStringTabs; i++) {
				str = "\t"+str;
			}
			return str;
		}
		public VisitResult Accept( UIControlVisitor visitor )
		{
			return Accept( visitor, 0 );
		}
		
		public virtual VisitResult Accept( UIControlVisitor visitor, int depth )
		{
			return visitor.Visit( this, depth );
		}
		
		protected GameObject FindBestParentGameObject()
		{
			UIControl_DrawCall drawCall = this.FindParent<UIControl_DrawCall>();
			if( drawCall != null )
			{
				return drawCall.GetGameObject();
			}
			else if( UISystemRoot.root != null )
			{
				return UISystemRoot.root;
			}
			else
			{
				Debug.LogError( "Could not find UISystemRoot.root. UI system will not render correctly." );
				return null;
			}
		}
		
		protected Vector2 ComputeGameObjectPosition()
		{
			Vector2 pos = position;
			for( UIControl it = parent; it != null && !( it is UIControl_DrawCall ); it = it.parent )
			{
				pos += it.position;
			}
			return pos;
		}
		
		public void RemoveFromTree()
		{
			if( parent != null )
			{
				parent.Remove( this );
			}
		}
		
		protected float CalcZOffset()
		{
			if( parent != null && info.inheritZOffset )
			{
				float branchZ = info.zOffset;
				float parentZ = parent.CalcZOffset();
				return branchZ + parentZ;
			}
			
			return info.zOffset;
		}
		
		protected UIControl GetTopmostParent()
		{
			UIControl topmost = this;
			while( topmost.parent != null ) {	topmost = topmost.parent;	}
			return topmost;
		}
		
		protected void UpdateInteractionPriority()
		{
			if( info.interactionPriority <= 0 ) { return; }
			UI topmostParentUi = GetTopmostParent() as UI;
			if( topmostParentUi != null )
			{
				topmostParentUi.UpdateCurrentInteractionPriority( info.interactionPriority );
			}
		}
		
		protected bool CanInteract()
		{
			UI topmostParentUi = GetTopmostParent() as UI;
			if( topmostParentUi != null )
			{
				return CalcInteractionPriority() >= topmostParentUi.currentInteractionPriority;
			}
			
			return true;
		}
		
		public int CalcInteractionPriority()
		{
			int priority = 0;
			UIControl c = this;
			while( c != null )
			{
				if( c.info.interactionPriority > priority )
				{
					priority = c.info.interactionPriority;
				}
				c = c.parent;
			}
			return priority;
		}
	}
	

}
