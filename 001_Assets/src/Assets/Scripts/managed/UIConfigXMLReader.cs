/*
 * Turns a UI configuration XML string into a UIConfig by reading four named sections under a root
 * <ui> element: atlases, fonts, controls and colors. Each section is found among the root's direct
 * children, and each of its child elements becomes one info object. Reflection fills those objects
 * from the element's attributes. An attribute name is matched first to a public property and then
 * to a public field of the same name. A failure inside a section makes that section null, while an
 * exception anywhere makes Load return null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;

namespace Priralin
{
	public static class UIConfigXMLReader
	{
		/// <summary>
		/// Returns null when the root is not &lt;ui&gt; or when parsing throws. The reader is
		/// closed in the finally block on every path.
		/// </summary>
		public static UIConfig Load(string xml)
		{
			XmlReader xmlReader = null;

			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreComments = true;
				// With no resolver set, external entities and DTDs referenced by the XML are not
				// fetched.
				settings.XmlResolver = null;

				xmlReader = XmlReader.Create(new StringReader(xml), settings);

				XmlDocument doc = new XmlDocument();
				doc.Load(xmlReader);

				XmlNode node = doc.DocumentElement;
				if (node.Name != "ui")
				{
					Debug.LogError("Invalid XML: should start with <ui> tag.");
					return null;
				}
				
				UIConfig config = new UIConfig();
				// A section that is absent comes back as null rather than an empty array, so
				// callers must handle null for each of the four fields.
				config.atlases = ParseProperties<UITextureAtlasInfo>("atlases", node);
				config.fonts = ParseUIFonts("fonts", node);
				config.controls = ParseUIControls(node);
				config.colors = ParseUIColors("colors", node);
				
				return config;
			}
			catch (Exception exception)
			{
				Debug.Log("An error happened parsing xml: " + exception.Message);
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Each child of the fonts section becomes a UIFontInfo from its own attributes. Its
		/// &lt;fontsize&gt; children become the UIBitmapFontInfo entries in sizes.
		/// </summary>
		private static UIFontInfo[] ParseUIFonts(string nodeName, XmlNode node)
		{
			// Only the first direct child whose name matches is used; later sections with the same
			// name are ignored.
			node = node.FirstChild;
			while (node != null && node.Name != nodeName)
			{
				node = node.NextSibling;
			}
			
			if (node == null)
			{
				return null;
			}
			
			List<UIFontInfo> infos = new List<UIFontInfo>();
			node = node.FirstChild;
			while(node != null)
			{
				UIFontInfo info = new UIFontInfo();
				infos.Add(info);
				if (!DeserializeProperties(node, info))
				{
					Debug.LogError("Error parsing xml: " + node.InnerXml);
					return null;
				}
				
				// sizes is assigned even when no <fontsize> child exists, so a font with none gets
				// an empty array.
				List<UIBitmapFontInfo> sizes = new List<UIBitmapFontInfo>();
				
				XmlNode child = node.FirstChild;
				while (child != null)
				{
					// Children with other names are skipped silently rather than treated as
					// errors.
					if (child.Name != "fontsize")
					{
						child = child.NextSibling;
						continue;
					}
					
					UIBitmapFontInfo sizeInfo = new UIBitmapFontInfo();
					if (!DeserializeProperties(child, sizeInfo))
					{
						Debug.LogError("Error parsing xml: " + child.InnerXml);
						return null;
					}
					sizes.Add(sizeInfo);
					
					child = child.NextSibling;
				}
				
				info.sizes = sizes.ToArray();
				
				node = node.NextSibling;
			}
			return infos.ToArray();
		}

		private static UIColorInfo[] ParseUIColors( string nodeName, XmlNode node )
		{
			node = node.FirstChild;
			while( node != null && node.Name != nodeName )
			{
				node = node.NextSibling;
			}
			
			if( node == null )
			{
				return null;
			}
			
			List<UIColorInfo> infos = new List<UIColorInfo>();
			node = node.FirstChild;
			while( node != null )
			{
				UIColorInfo info = new UIColorInfo();
				infos.Add( info );
				if( !DeserializeProperties( node, info ) )
				{
					Debug.LogError( "Error parsing xml: " + node.InnerXml );
					return null;
				}
				
				node = node.NextSibling;
			}
			return infos.ToArray();
		}
		
		/// <summary>
		/// Generic form of the section reader, used for atlases; T needs a parameterless
		/// constructor so that one instance can be made per child element.
		/// </summary>
		private static T[] ParseProperties<T>( string nodeName, XmlNode node ) where T : new()
		{
			node = node.FirstChild;
			while( node != null && node.Name != nodeName )
			{
				node = node.NextSibling;
			}
			
			if( node == null )
			{
				return null;
			}
			
			List<T> infos = new List<T>();
			node = node.FirstChild;
			while( node != null )
			{
				// The object is added to the list before it is filled, but on failure the whole
				// list is discarded and null is returned.
				T info = new T();
				
				infos.Add( info );
				if( !DeserializeProperties( node, info ) )
				{
					Debug.LogError( "Error parsing xml: " + node.InnerXml );
					return null;
				}
				
				node = node.NextSibling;
			}
			return infos.ToArray();
		}
		
		/// <summary>
		/// Each direct child of &lt;controls&gt; becomes a top-level UIControlInfo. Nested elements
		/// become its children through recursion.
		/// </summary>
		private static UIControlInfo[] ParseUIControls( XmlNode node )
		{
			node = node.FirstChild;
			while( node != null && node.Name != "controls" )
			{
				node = node.NextSibling;
			}
			
			if( node == null )
			{
				return null;
			}
			
			if( node.Name != "controls" )
			{
				Debug.LogError( "Error parsing xml." );
				return null;
			}
		
			List<UIControlInfo> controls = new List<UIControlInfo>();
			
			node = node.FirstChild;
			while( node != null )
			{
				UIControlInfo info = new UIControlInfo();
				controls.Add( info );
				
				if( !ReadUIControlInfoXmlFromNode( node, info ) )
				{
					return null;
				}
			
				node = node.NextSibling;
			}
			
			return controls.ToArray();
		}
		
		/// <summary>
		/// Returns false only when no property has the attribute's name, or when a value fails to
		/// parse or set. A property of a type not handled below is left unset and still returns
		/// true.
		/// </summary>
		private static bool SetObjectPropertyFromAttribute( object o, XmlAttribute xmlAttribute )
		{
			Type objectType = o.GetType();
			// The lookup matches the attribute name exactly, including case.
			PropertyInfo propertyInfo = objectType.GetProperty( xmlAttribute.Name );
			if( propertyInfo == null )
			{
				return false;
			}

			Type propertyType = propertyInfo.PropertyType;
			
			if( propertyType == typeof( string ) )
			{
				try
				{
					propertyInfo.SetValue( o, xmlAttribute.Value, null );
				}
				catch( System.Exception exception )
				{
					Debug.LogError( exception.ToString() );
					return false;
				}
			}
			// For string properties none of the later type checks match, so control reaches the
			// final return true.
			if( propertyType == typeof( int ) )
			{				
				int v = 0;
				// Integers are parsed with the current culture, while floats below use the
				// invariant culture.
				if( Int32.TryParse( xmlAttribute.Value, out v ) )
				{
					try
					{
						propertyInfo.SetValue( o, v, null );
					}
					catch( System.Exception exception )
					{
						Debug.LogError( exception.ToString() );
						return false;
					}
				}
				else
				{
					Debug.LogError( "Error parsing integer property " + xmlAttribute.Name );
					return false;
				}
			}
			else if( propertyType == typeof( float ) )
			{
				float v = 0;
				if( float.TryParse( xmlAttribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v ) )
				{
					try
					{
						propertyInfo.SetValue( o, v, null );
					}
					catch( System.Exception exception )
					{
						Debug.LogError( exception.ToString() );
						return false;
					}
				}
				else
				{
					Debug.LogError( "Error parsing float property " + xmlAttribute.Name );
					return false;
				}
			}
			else if( propertyType == typeof( bool ) )
			{
				bool v = false;
				if( bool.TryParse( xmlAttribute.Value, out v ) )
				{
					try
					{
						propertyInfo.SetValue( o, v, null );
					}
					catch( System.Exception exception )
					{
						Debug.LogError( exception.ToString() );
						return false;
					}
				}
				else
				{
					Debug.LogError( "Error parsing bool property " + xmlAttribute.Name );
					return false;
				}
			}
			else if( propertyType == typeof( Vector4 ) )
			{
				// Expects exactly four comma-separated invariant-culture floats. For example,
				// "0,0.5,1,1" gives Vector4(0, 0.5, 1, 1), while "0,0,1" fails.
				string[] components = xmlAttribute.Value.Split( ',' );
				if( components.Length == 4 )
				{
					float[] values = new float[4];
					if( float.TryParse( components[0], NumberStyles.Float, CultureInfo.InvariantCulture, out values[0] ) &&
						float.TryParse( components[1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[1] ) &&
						float.TryParse( components[2], NumberStyles.Float, CultureInfo.InvariantCulture, out values[2] ) &&
						float.TryParse( components[3], NumberStyles.Float, CultureInfo.InvariantCulture, out values[3] ) )
					{
						propertyInfo.SetValue( o, new Vector4( values[0], values[1], values[2], values[3] ), null );
						return true;
					}
				}
				
				Debug.LogError( "Error parsing Vector4 property " + xmlAttribute.Name );
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Field counterpart of the property setter; it handles string, int, float and bool but not
		/// Vector4. Fields of other types are left unset and count as success.
		/// </summary>
		private static bool SetObjectFieldFromAttribute( object o, XmlAttribute xmlAttribute )
		{
			Type objectType = o.GetType();
			FieldInfo fieldInfo = objectType.GetField( xmlAttribute.Name );
			if( fieldInfo == null )
			{
				Debug.LogError( "Invalid xml attribute: " + xmlAttribute.Name );
				return false;
			}
			
			Type fieldType = fieldInfo.FieldType;
			
			if( fieldType == typeof( string ) )
			{
				try
				{
					fieldInfo.SetValue( o, xmlAttribute.Value );
				}
				catch( System.Exception exception )
				{
					Debug.LogError( exception.ToString() );
					return false;
				}
			}
			if( fieldType == typeof( int ) )
			{				
				int v = 0;
				if( Int32.TryParse( xmlAttribute.Value, out v ) )
				{
					try
					{
						fieldInfo.SetValue( o, v );
					}
					catch( System.Exception exception )
					{
						Debug.LogError( exception.ToString() );
						return false;
					}
				}
				else
				{
					Debug.LogError( "Error parsing integer property " + xmlAttribute.Name );
					return false;
				}
			}
			else if( fieldType == typeof( float ) )
			{
				float v = 0;
				if( float.TryParse( xmlAttribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v ) )
				{
					try
					{
						fieldInfo.SetValue( o, v );
					}
					catch( System.Exception exception )
					{
						Debug.LogError( exception.ToString() );
						return false;
					}
				}
				else
				{
					Debug.LogError( "Error parsing float property " + xmlAttribute.Name );
					return false;
				}
			}
			else if( fieldType == typeof( bool ) )
			{
				bool v = false;
				if( bool.TryParse( xmlAttribute.Value, out v ) )
				{
					try
					{
						fieldInfo.SetValue( o, v );
					}
					catch( System.Exception exception )
					{
						Debug.LogError( exception.ToString() );
						return false;
					}
				}
				else
				{
					Debug.LogError( "Error parsing bool property " + xmlAttribute.Name );
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Attributes are applied in document order, and processing stops at the first failure.
		/// Attributes already applied stay set on the object.
		/// </summary>
		private static bool DeserializeProperties( XmlNode node, object o )
		{
			XmlAttributeCollection attributes = node.Attributes;
			foreach( XmlAttribute attribute in attributes )
			{
				// A property whose value fails to parse also sends the attribute on to the field
				// lookup. So a bad value usually ends in the invalid-attribute error.
				if( !SetObjectPropertyFromAttribute( o, attribute ) && 
					!SetObjectFieldFromAttribute( o, attribute ) )
				{
					Debug.LogError( "Invalid xml attribute: " + attribute.Name );
					return false;
				}
			}	
			
			return true;
		}

		/// <summary>
		/// The element name itself is stored as the control's type. For example, &lt;button
		/// id="ok"/&gt; gives type "button" with id set from the attribute.
		/// </summary>
		private static bool ReadUIControlInfoXmlFromNode( XmlNode node, UIControlInfo info )
		{
			info.type = node.Name;
			if( !DeserializeProperties( node, info ) )
			{
				return false;
			}
			
			List<UIControlInfo> children = new List<UIControlInfo>();
			
			node = node.FirstChild;
			while( node != null )
			{
				UIControlInfo child = new UIControlInfo();
				children.Add( child );
				
				// Any failure deep in the tree makes every level return false. ParseUIControls
				// then returns null for the whole controls section.
				if( !ReadUIControlInfoXmlFromNode( node, child ) )
				{
					Debug.LogError( "Error parsing XML: " + node.InnerXml );
					return false;
				}
				node = node.NextSibling;
			}
			
			// children is assigned only when at least one child element exists; a leaf keeps
			// whatever value UIControlInfo starts with.
			if( children.Count > 0 )
			{
				info.children = children.ToArray();
			}
			
			return true;
		}
	}
}
