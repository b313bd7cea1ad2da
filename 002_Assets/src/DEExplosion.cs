/*
 * Finds the objects in a circle around the position and damages each one the filters let through,
 * then shows the effect prefab and plays the sound at the centre. The side of each target is
 * compared with the hit mask's attacking bit, so without friendlyFire only the other side is hurt.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Area damage: hurts what the hit mask allows within the radius, and shows the effect and plays the sound.
/// </summary>
public static class DEExplosion
{
    public static void Create(DEGameState world, Vector3 position, int damage, float radius, string effectPrefab, string audioId,
        bool friendlyFire, int hitMask, DEObject owner, bool relationalDamageReduction, bool damageOwner)
    {
        Vector2 centre = position;
        bool fromAttackers = (hitMask & DEHitMask.FactionAttacking) != 0;

        List<DEObject> objects = world.GetObjectsInArea<DEObject>(new FShape_Circle(centre, radius), false);
        for (int i = 0; objects != null && i < objects.Count; i++)
        {
            DEObject obj = objects[i];
            if (obj.hitPoints <= 0 || !obj.isTargetable || (obj == owner && !damageOwner))
            {
                continue;
            }

            DEObject_Unit unit = obj as DEObject_Unit;
            bool isAttacker;
            if (unit != null)
            {
                // Units above the ground need the Air bit, structures need Ground, and objects of
                // any other kind are never damaged.
                if (unit.position3D.z > 0 && (hitMask & DEHitMask.Air) == 0)
                {
                    continue;
                }
                isAttacker = !unit.friendly;
            }
            else if (obj is DEObject_Structure)
            {
                if ((hitMask & DEHitMask.Ground) == 0)
                {
                    continue;
                }
                isAttacker = false;
            }
            else
            {
                continue;
            }
            if (isAttacker == fromAttackers && !friendlyFire)
            {
                continue;
            }

            float points = damage;
            if (relationalDamageReduction)
            {
                // With reduction, damage falls linearly to zero at the radius, measured to a
                // unit's position or a structure's nearest shape point: 100 damage, radius 4,
                // distance 1 gives 75.
                float distance = ((unit != null ? unit.position2D : obj.shape.ClosestPoint(centre)) - centre).magnitude;
                points *= DE.Clamp01(1f - distance / radius);
            }
            obj.TakeHit(points, obj.position2D - centre, owner);
        }

        RenderObjectManager.CreatePrefabEffect(effectPrefab, position, 1f);
        AudioManager.Play(audioId, centre);
    }
}
