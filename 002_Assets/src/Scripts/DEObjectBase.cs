/*
 * Minimal base for items owned by a DEGameState. It holds the world link, an update order (default
 * 100) and a removal flag. RemoveFromWorld runs Shutdown first, then detaches from the world if
 * there is one.
 */
using UnityEngine;


public abstract class DEObjectBase {
	public DEGameState world;
	protected int _updateOrder = 100;
	public bool _markedAsRemoved = false;
	
	public abstract bool isSavedWithGameState {
		get;
	}
	
	#region Construction
	
	protected DEObjectBase() {
	}
	
	#endregion
	
	#region Members
	
	public int updateOrder {
		get {
			return _updateOrder;
		}
	}
	
	public virtual void RemoveFromWorld() {
		Shutdown();
		
		if (world != null) {
			world.Remove(this);
		}
	}
	
	public virtual void Shutdown() {
	}
	

	#endregion
	#region Update
	
	public virtual void Update() {
	}
	
	#endregion
}
