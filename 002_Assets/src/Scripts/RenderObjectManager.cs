/*
 * Builds and tracks the visuals of game objects. Create asks createFunc, which is
 * DefaultCreateFunc unless replaced, for a RenderObject for a DEObject and keeps every non-null
 * result in a list that Update and RecreateAll walk on each call; Remove drops an object from that
 * list. The enabled flag short-circuits creation, updates, recreation and most effect helpers. The
 * effect helpers spawn UI controls, a camera shake or a currency popup under Map.mapRoot,
 * converting map positions with Map.MapToUI.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public static class RenderObjectManager
{
	/// <summary>
	/// Signature of the factory that Create calls; a null return means the object gets no visual.
	/// </summary>
	public delegate RenderObject CreateFunc(DEObject o);

	/// <summary>
	/// When false, Create and CreatePrefabEffect return null and Update, RecreateAll,
	/// CameraShakeEffect and both CreateUISystemEffect overloads do nothing;
	/// CreateGiveCurrencyEffect does not read it.
	/// </summary>
	public static bool enabled;

	private static List<RenderObject> objects;

	public static CreateFunc createFunc;

	static RenderObjectManager()
	{
		enabled = true;
		objects = new List<RenderObject>();
		createFunc = null;
		createFunc = DefaultCreateFunc;
	}

	/// <summary>
	/// Returns null without calling the factory when disabled. A null factory result is logged with
	/// the object's type id and is not tracked, so this class never updates or recreates it.
	/// </summary>
	public static RenderObject Create(DEObject o)
	{
		if (!enabled)
		{
			return null;
		}
		RenderObject renderObject = createFunc(o);
		if (renderObject == null)
		{
			Debug.LogError("Unable to create render object for " + o.objectTypeId);
		}
		else
		{
			objects.Add(renderObject);
		}
		return renderObject;
	}

	/// <summary>
	/// Every type check runs and none returns early, so if an object matches more than one test,
	/// the assignment from the last matching test is kept and moving a check changes which visual
	/// wins. An object that matches no test yields null, which Create reports as an error.
	/// </summary>
	public static RenderObject DefaultCreateFunc(DEObject o)
	{
		RenderObject renderObject = null;
		if (o is DEObject_UnitProducer)
		{
			renderObject = new RenderObject_UnitProducer(o as DEObject_UnitProducer);
		}
		if (o is DEObject_Barracks)
		{
			renderObject = new RenderObject_Structure(o as DEObject_Barracks);
		}
		if (o is DEObject_Wall)
		{
			renderObject = new RenderObject_Wall(o as DEObject_Wall);
		}
		if (o is DEObject_Connection)
		{
			renderObject = new RenderObject_Connection(o as DEObject_Connection);
		}
		if (o is DEObject_GuardTower)
		{
			renderObject = new RenderObject_GuardTower(o as DEObject_GuardTower);
		}
		if (o is DEObject_MachineGun)
		{
			renderObject = new RenderObject_MachineGun(o as DEObject_MachineGun);
		}
		if (o is DEObject_Mortar)
		{
			renderObject = new RenderObject_Mortar(o as DEObject_Mortar);
		}
		if (o is DEObject_Projectile_Shot)
		{
			renderObject = new RenderObject_Projectile_Shot(o as DEObject_Projectile_Shot);
		}
		// Projectiles and the C4 bomb use the generic RenderObject_SpriteAnim_SimpleAnim with an
		// atlas, base name and anim name. The bool turns the spot shadow on or off, the next float
		// sets the shadow size, and the grenade's trailing 0.5 is its z-offset tweak.
		if (o is DEObject_Projectile_Grenade)
		{
			renderObject = new RenderObject_SpriteAnim_SimpleAnim(o, DE.GCPrefix("Atlases/Units/units1Atlas"), "grenade", "roll", DE.GCPrefix("Atlases/Units/units1Material"), true, 20f, 0.5f);
		}
		if (o is DEObject_Projectile_Mortar)
		{
			renderObject = new RenderObject_SpriteAnim_SimpleAnim(o, DE.GCPrefix("Atlases/Map/Map0Atlas"), "mortar", "fly", DE.GCPrefix("Atlases/Map/Map0Material"), true, 15f);
		}
		if (o is DEObject_C4Bomb)
		{
			renderObject = new RenderObject_SpriteAnim_SimpleAnim(o, DE.GCPrefix("Atlases/Units/units1Atlas"), "c4bomb", "flash", DE.GCPrefix("Atlases/Units/units1Material"), false, 20f);
		}
		if (o is DEObject_StorageSilver)
		{
			renderObject = new RenderObject_StorageSilver(o as DEObject_StorageSilver);
		}
		if (o is DEObject_StorageLifeForce)
		{
			renderObject = new RenderObject_StorageLifeForce(o as DEObject_StorageLifeForce);
		}
		if (o is DEObject_ExtractorLifeForce)
		{
			renderObject = new RenderObject_ExtractorLifeForce(o as DEObject_ExtractorLifeForce);
		}
		if (o is DEObject_ExtractorSilver)
		{
			renderObject = new RenderObject_ExtractorSilver(o as DEObject_ExtractorSilver);
		}
		if (o is DEObject_HighCommand)
		{
			renderObject = new RenderObject_HighCommand(o as DEObject_HighCommand);
		}
		if (o is DEObject_Hutch)
		{
			renderObject = new RenderObject_Structure(o as DEObject_Hutch);
		}
		if (o is DEObject_Workshop)
		{
			renderObject = new RenderObject_Workshop(o as DEObject_Workshop);
		}
		if (o is DEObject_Removable)
		{
			renderObject = new RenderObject_Removable(o as DEObject_Removable);
		}
		if (o is DEObject_TopPlayerStatue)
		{
			renderObject = new RenderObject_Structure(o as DEObject_TopPlayerStatue);
		}
		if (o is DEObject_LeaderboardStatue)
		{
			renderObject = new RenderObject_Structure(o as DEObject_LeaderboardStatue);
		}
		if (o is DEObject_Bunker)
		{
			renderObject = new RenderObject_Structure(o as DEObject_Bunker);
		}
		if (o is DEObject_Embassy)
		{
			renderObject = new RenderObject_Embassy(o as DEObject_Embassy);
		}
		if (o is DEObject_Unit_DemExp)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_DemExp);
		}
		if (o is DEObject_Unit_Thief)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Thief);
		}
		if (o is DEObject_Unit_Warrior)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Warrior);
		}
		if (o is DEObject_Unit_Wrecker)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Wrecker);
		}
		if (o is DEObject_Unit_Soldier)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Soldier);
		}
		if (o is DEObject_Unit_Sniper)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Sniper);
		}
		if (o is DEObject_Unit_Grenadier)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Grenadier);
		}
		if (o is DEObject_Unit_Medic)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Medic);
		}
		if (o is DEObject_Unit_NPC_Builder)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_NPC_Builder);
		}
		if (o is DEObject_Unit_ForcesDeployer)
		{
			renderObject = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_ForcesDeployer);
		}
		// Both trap kinds are passed as DEObject_Trap to the same trap visual.
		if (o is DEObject_Trap_Jaws)
		{
			renderObject = new RenderObject_Structure_Trap(o as DEObject_Trap);
		}
		if (o is DEObject_Trap_Mine)
		{
			renderObject = new RenderObject_Structure_Trap(o as DEObject_Trap);
		}
		return renderObject;
	}

	/// <summary>
	/// Ignores null and untracked objects; it only stops tracking the object and does nothing else
	/// to it.
	/// </summary>
	public static void Remove(RenderObject o)
	{
		if (o != null && objects.Contains(o))
		{
			objects.Remove(o);
		}
	}

	/// <summary>
	/// Calls Update on each tracked object in list order, once per call.
	/// </summary>
	public static void Update()
	{
		if (enabled)
		{
			for (int i = 0; i < objects.Count; i++)
			{
				objects[i].Update();
			}
		}
	}

	/// <summary>
	/// Converts the map position to UI coordinates and creates a control from prefab_template, with
	/// the offset written as the text x,y and a z-offset of 10. The attached auto-remove timer gets
	/// duration, except when DE.isGC is set, where it gets -1.
	/// </summary>
	public static UIControl_Prefab CreatePrefabEffect(string prefabPath, Vector3 mapPosition, float duration)
	{
		if (!enabled)
		{
			return null;
		}
		Vector2 vector = Map.MapToUI(mapPosition);
		UIControl_Prefab uIControl_Prefab = UISystem.CreateControl<UIControl_Prefab>("prefab_template");
		uIControl_Prefab.MakeInfoUnique();
		uIControl_Prefab.info.resourcePath = prefabPath;
		uIControl_Prefab.info.zOffset = 10f;
		uIControl_Prefab.info.offset = string.Concat(vector.x, ",", vector.y);
		UIHandler_AutoRemove uIHandler_AutoRemove = uIControl_Prefab.AddHandler<UIHandler_AutoRemove>();
		uIHandler_AutoRemove.timer = (DE.isGC ? (-1f) : duration);
		Map.mapRoot.Add(uIControl_Prefab);
		return uIControl_Prefab;
	}

	/// <summary>
	/// Places the named control once at a fixed map position; nothing is added when UISystem
	/// returns null for controlId.
	/// </summary>
	public static void CreateUISystemEffect(string controlId, Vector2 mapPosition)
	{
		if (enabled)
		{
			UIControl uIControl = UISystem.CreateControl(controlId);
			if (uIControl != null)
			{
				Vector2 vector = Map.MapToUI(mapPosition);
				uIControl.MakeInfoUnique().offset = string.Concat(vector.x, ",", vector.y);
				Map.mapRoot.Add(uIControl);
			}
		}
	}

	/// <summary>
	/// Unlike the position overload, this sets no offset and instead attaches a handler constructed
	/// with objectToFollow.
	/// </summary>
	public static void CreateUISystemEffect(string controlId, DEObject objectToFollow)
	{
		if (enabled)
		{
			UIControl uIControl = UISystem.CreateControl(controlId);
			if (uIControl != null)
			{
				UIHandler_FollowDEObject handler = new UIHandler_FollowDEObject(objectToFollow);
				uIControl.AddHandler(handler);
				Map.mapRoot.Add(uIControl);
			}
		}
	}

	/// <summary>
	/// Reuses an existing shake handler on the map root, so a repeated shake resets its settings
	/// instead of adding a second handler. The settings are half a second at frequency 15, with a
	/// magnitude of 50 pixels when DE.isGC is set and 20 otherwise.
	/// </summary>
	public static void CameraShakeEffect()
	{
		if (enabled)
		{
			UIHandler_CameraShakeEffect uIHandler_CameraShakeEffect = Map.mapRoot.FindHandler<UIHandler_CameraShakeEffect>();
			if (uIHandler_CameraShakeEffect == null)
			{
				uIHandler_CameraShakeEffect = Map.mapRoot.AddHandler<UIHandler_CameraShakeEffect>();
			}
			uIHandler_CameraShakeEffect.totalTime = 0.5f;
			uIHandler_CameraShakeEffect.magnitudePixels = (DE.isGC ? 50 : 20);
			uIHandler_CameraShakeEffect.frequency = 15f;
		}
	}

	public static void RecreateAll()
	{
		if (!enabled)
		{
			return;
		}
		// Calls Recreate on each tracked object in list order.
		for (int i = 0; objects != null && i < objects.Count; i++)
		{
			objects[i].Recreate();
		}
	}

	/// <summary>
	/// Builds a popup from the giveSpecialCurrency control at the converted position with a
	/// z-offset of -51. It passes the amount and the currency's colour prefix to the effect handler
	/// and sets the first sprite found to the currency icon. It runs whether or not enabled is set.
	/// </summary>
	public static void CreateGiveCurrencyEffect(Vector2 worldPos, DECurrencyType currencyType, int amount)
	{
		UIControl_DrawCall uIControl_DrawCall = UISystem.CreateControl<UIControl_DrawCall>("giveSpecialCurrency");
		if (uIControl_DrawCall != null)
		{
			Vector2 vector = Map.MapToUI(worldPos);
			uIControl_DrawCall.MakeInfoUnique();
			uIControl_DrawCall.info.offset = string.Concat(vector.x, ",", vector.y);
			uIControl_DrawCall.info.zOffset = -51f;
			uIControl_DrawCall.position = vector;
			uIControl_DrawCall.FindHandler<UIHandler_GiveSpecialCurrencyEffect>().amount = amount;
			uIControl_DrawCall.FindHandler<UIHandler_GiveSpecialCurrencyEffect>().stringPrefix = DECurrencyTypeName.GetColor(currencyType);
			uIControl_DrawCall.FindControl<UIControl_Sprite>(true).MakeInfoUnique().spriteId = DECurrencyTypeName.IconName(currencyType);
			Map.mapRoot.Add(uIControl_DrawCall);
		}
	}
}
