/*
 * Wraps a List<T> of descriptors: Save writes each item's ToData under its index as text, and
 * Restore clears the list and refills it with new T objects loaded from those keys. Adding,
 * removing and enumerating go straight to the inner list.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An ordered list of unit descriptors that saves as one DEObjectData ("0", "1", ...).
/// </summary>
public class UnitDescriptorList<T> : IEnumerable<T> where T : UnitDescriptor, new() {
	protected List<T> items = new List<T>();

	public int Size() {
		return items.Count;
	}

	public T GetAt( int index ) {
		return items[ index ];
	}

	public void Add( T item ) {
		items.Add( item );
	}

	public void RemoveAt( int index ) {
		items.RemoveAt( index );
	}

	public bool Remove( T item ) {
		return items.Remove( item );
	}

	public void RemoveAll() {
		items.Clear();
	}

	public DEObjectData Save() {
		DEObjectData data = new DEObjectData();
		for( int i = 0; i < items.Count; i++ ) {
			data.SetData( i.ToString(), items[ i ].ToData() );
		}
		return data;
	}

	public bool Restore( DEObjectData data ) {
		if( data == null ) {
			return false;
		}
		items.Clear();
		// Reading stops at the first missing index: with keys 0, 1 and 3, key 3 is never read.
		for( int i = 0; data.ContainsKey( i.ToString() ); i++ ) {
			T item = new T();
			if( item.LoadFromData( data.GetData( i.ToString() ) ) ) {
				items.Add( item );
			}
			else {
				DEDebug.LogError( "Unable to restore unit descriptor " + i );
			}
		}
		return true;
	}

	public IEnumerator<T> GetEnumerator() {
		return items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}
}
