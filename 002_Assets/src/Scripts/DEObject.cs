/*
 * Abstract base for game-world objects, holding an id, hit points, a level and a shape whose
 * centre is the 2D position, with the vertical coordinate kept separately. Per-level stats come
 * from a spreadsheet helper that is created lazily and cached. Save writes "objectTypeId", "id",
 * "pos", "hitPoints" and "level" into DEObjectData, and Restore reads them back and rejects
 * positions outside the map. Update creates the render object the first time it runs, and Shutdown
 * closes that object before the base shutdown. Damage and healing both pass through the attack
 * bonus multiplier and are then clamped.
 */
using UnityEngine;

public abstract class DEObject : DEObjectBase
{
	public int id;
	public float hitPoints;
	protected int _level = 0;
	public FShape shape;
	
	private RenderObject _renderObject = null;
	
	protected float _verticalPos = 0.0f;
	
	private SpreadsheetHelper _spreadsheet = null;
	
	public abstract FShape_Rect outerBounds {
		get;
	}
	
	public abstract string objectTypeId {
		get;
	}
	
	public virtual bool isTargetable {
		get {
			return true;
		}
	}
	
	public abstract void AlignToGrid();
	
	#region Position

	public Vector2 position2D {
		get {
			return shape.centre;
		}
	}

	public Vector3 position3D {
		get {
			return new Vector3(shape.centre.x, shape.centre.y, _verticalPos);
		}
	}

	public virtual void SetPosition(Vector2 pos) {
		shape.centre = pos;
	}

	/// <summary>
	/// Assigning to the 2D centre drops z, so z is kept in _verticalPos for position3D.
	/// </summary>
	public virtual void SetPosition(Vector3 pos) {
		shape.centre = pos;
		_verticalPos = pos.z;
	}

	#endregion	
	#region Level
	
	/// <summary>
	/// Negative values never survive: the getter reports a negative stored value as 0, and the
	/// setter logs the error and stores 0.
	/// </summary>
	public int level {
		get {
			return _level < 0 ? 0 : _level;
		}
		set {
			if (value < 0) {
				DEDebug.LogError("Invalid level for object:" + value + ". Minimum is 0.");
				_level = 0;
			} else {
				_level = value;
			}
		}
	}
	
	#endregion
	#region RenderObject
	
	public RenderObject renderObject {
		get {
			return _renderObject;
		}
	}
	
	#endregion
	#region Spreadsheet
	
	/// <summary>
	/// The helper is built on first access and reused after that.
	/// </summary>
	public SpreadsheetHelper spreadsheet {
		get {
			if (_spreadsheet != null) {
				return _spreadsheet;
			}
			_spreadsheet = new SpreadsheetHelper_DEObject(this);
			return _spreadsheet;
		}
	}
	
	#endregion
	
	/// <summary>
	/// The render object is created lazily here, so it first appears after the object's first
	/// update rather than when it is constructed.
	/// </summary>
	public override void Update() {
		base.Update();
		CreateRenderObject();
	}
	
	#region RenderObject

	public void CreateRenderObject() {
		if (renderObject == null) {
			_renderObject = RenderObjectManager.Create(this);
		}
	}
	
	#endregion
	public override void Shutdown() {
		if (renderObject != null) {
			renderObject.Shutdown();
		}
		base.Shutdown();
	}

	public bool Collide(DEObject other) {
		return shape.Collide(other.shape);
	}

	public virtual DEObjectData Save() {
		DEObjectData data = new DEObjectData();
		data.SetString("objectTypeId", this.objectTypeId);
		data.SetInt("id", this.id);
		data.SetVector2("pos", this.position2D);
		data.SetFloat("hitPoints", this.hitPoints);
		data.SetInt("level", this.level);
		return data;
	}

	/// <summary>
	/// If "pos" is missing, the current position is kept for the bounds check. Missing hit points
	/// default to 0 and a missing level defaults to 1. On failure, the fields have already been
	/// assigned.
	/// </summary>
	public virtual bool Restore(DEObjectData data) {
		this.id = data.GetInt("id");
		
		if (data.ContainsKey("pos")) {
			SetPosition(data.GetVector2("pos"));
		}
		
		this.hitPoints = data.GetFloat("hitPoints", 0);
		this.level = data.GetInt("level", 1);
		
		if (!Map.IsWithinBounds(this)) {
			DEDebug.LogError("pos is not within bounds!");
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// A true result means the message was handled, so overrides can fall back to this. Upgrading
	/// is capped at spreadsheet.maxLevel, and downgrading never goes below 1, so a downgrade at
	/// level 1 leaves it at 1.
	/// </summary>
	public virtual bool ProcessMessage(DEObjectData message) {
		if (message.GetString("id") == "remove") {
			RemoveFromWorld();
			return true;
		} else if (message.GetString("id") == "forceupgrade") {
			level = DE.Min(level + 1, spreadsheet.maxLevel);
			return true;
		} else if (message.GetString("id") == "forcedowngrade") {
			level = DE.Max(1, level - 1);
			return true;
		}
		return false;		
	}
	
	/// <summary>
	/// For example, 30 hit points hit by 50 points after the multiplier ends at 0, never at -20.
	/// </summary>
	public virtual void TakeHit(float points, Vector2 hitDirection, DEObject attacker) {
		points = DEAttackBonusSystem.ApplyMultiplier(points, attacker, this);
		
		float storeHitPoints = hitPoints;
		
		storeHitPoints = storeHitPoints - points;
		storeHitPoints = DE.Max(storeHitPoints, 0f);
		
		hitPoints = storeHitPoints;
	}
	
	/// <summary>
	/// The result is clamped between 0 and CalcMaxHitPoints, and the healing effect is spawned even
	/// when health was already full.
	/// </summary>
	public virtual void Heal(float points, Vector2 hitDirection, DEObject attacker) {
		points = DEAttackBonusSystem.ApplyMultiplier(points, attacker, this);
		
		float storeHitPoints = hitPoints;
		
		storeHitPoints = storeHitPoints + points;
		storeHitPoints = DE.Clamp(storeHitPoints, 0f, (float)CalcMaxHitPoints());
		
		hitPoints = storeHitPoints;
		
		RenderObjectManager.CreatePrefabEffect("Effects/Healing", this.position2D, 1f);
	}
	
	public virtual int CalcMaxHitPoints() {
		return spreadsheet.maxHitpoints;
	}
	
	public override string ToString() {
		string s = "";
		s += "id=" + id + "\n";
		s += "objectTypeId=" + objectTypeId + "\n";
		s += "hitPoints=" + hitPoints + "\n";
		s += "level=" + level + "\n";
		s += "position=" + position2D + "\n";
		return s;
	}
	
	/// <summary>
	/// A throwaway object is created only to read its spreadsheet name. The result is null when the
	/// factory returns null or the name is null.
	/// </summary>
	public static string FindNiceName(string objectTypeId) {
		DEObject obj = DEObjectFactory.Create(objectTypeId);
		if (obj != null) {
			string s = obj.spreadsheet.niceName;
			return s != null ? s.Trim() : null;
		}
		return null;
	}
	
	public virtual void RestoreHitpoints() {
		hitPoints = CalcMaxHitPoints();
	}
	
	public delegate void PopulateInfoGridDelegate(string text, UIHandler_SetLabelFunc.GetTextDelegate getTextFunc, bool addVerticalSpace = false);
	
	/// <summary>
	/// For an upgrade, the level is raised briefly so the spreadsheet gives the next level's
	/// maximum, then lowered again, and both values are captured at that moment. For example, 400
	/// now and 450 next shows "400#FFFF00FF + 50". Otherwise, the delegate reads the maximum each
	/// time it is shown. The final call adds vertical spacing.
	/// </summary>
	public virtual void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade) {
		if (forUpgrade) {
			int currentMaxhitpoints = spreadsheet.maxHitpoints;
			++level;
			int nextMaxHitpoints = spreadsheet.maxHitpoints;
			--level;
			addContentLine(Priralin.UIText.Get("hit_points"), delegate() {
				return currentMaxhitpoints + "#FFFF00FF + " + (nextMaxHitpoints - currentMaxhitpoints);
			});
		} else {
			addContentLine(Priralin.UIText.Get("hit_points"), delegate() {
				return spreadsheet.maxHitpoints.ToString();
			});
		}
		
		addContentLine(null, null, true);
	}
	
	/// <summary>
	/// When the two values are equal, only the current value is shown, without a delta.
	/// </summary>
	public static UIHandler_SetLabelFunc.GetTextDelegate UpgradeDeltaDelegate(int currentValue, int nextValue) {
		return delegate() {
			if (currentValue - nextValue == 0) {
				return currentValue + "";
			}
			return currentValue + "#FFFF00FF + " + (nextValue - currentValue);
		};
	}
	/// <summary>
	/// Values are formatted with two decimals. The equality test is exact, so tiny float
	/// differences still show a delta.
	/// </summary>
	public static UIHandler_SetLabelFunc.GetTextDelegate UpgradeDeltaDelegate(float currentValue, float nextValue) {
		return delegate() {
			if (currentValue - nextValue == 0) {
				return currentValue.ToString("0.00");
			}
			return currentValue.ToString("0.00") + "#FFFF00FF + " + (nextValue - currentValue).ToString("0.00");
		};
	}
	
	public virtual bool HasMaxQuantityBeenReached() {
		return false;
	}
	
	public virtual string GetShopWindowText() {
		return null;
	}
	
	public bool IsHealthFull() {
		return hitPoints >= CalcMaxHitPoints();
	}
	
	/// <summary>
	/// Costs are checked in a fixed order: currency B if it is above zero, then currency A whenever
	/// its row exists (even at zero), then currency P if it is above zero. If none applies, the
	/// error is logged and false is returned with a zero amount, a null icon and INVALID.
	/// </summary>
	public static bool GetCurrencyAmountTypeAndIcon(DEObject obj, out int amount, out string icon, out DECurrencyType currencyType) {
		if (obj.spreadsheet.currencyBCost > 0) {
			icon = "icon_lifeforce";
			amount = obj.spreadsheet.currencyBCost;
			currencyType = DECurrencyType.LifeForce;
		} else if (obj.spreadsheet.HasRow(obj, "currencyACost")) {
			icon = "icon_silver";
			amount = obj.spreadsheet.currencyACost;
			currencyType = DECurrencyType.Currency0;
		} else if (obj.spreadsheet.currencyPCost > 0) {
			icon = "icon_crystals";
			amount = obj.spreadsheet.currencyPCost;
			currencyType = DECurrencyType.CurrencyP;
		} else {
			DEDebug.LogError("Couldn't determine cost for obj " + obj);
			amount = 0;
			icon = null;
			currencyType = DECurrencyType.INVALID;
			return false;
		}
		return true;
	}
}
