/*
 * Static cache of materials keyed by path. Get returns the stored material if it is still alive.
 * Otherwise it loads from Resources, trying the "_GC/" prefix first, and stores an instantiated
 * copy. A failed load logs an error, is not cached, and is retried on the next call.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Priralin {
public class UIMaterialCache {
    private static Dictionary<string, Material> cachedMaterials = new Dictionary<string, Material>();

    public static Material Get(string materialPath) {
        // Unity's null comparison also catches destroyed materials, which are then reloaded.
        if (cachedMaterials.ContainsKey(materialPath) && cachedMaterials[materialPath] != null)
            return cachedMaterials[materialPath];

        Material material = null;

        UnityEngine.Object obj = Resources.Load("_GC/" + materialPath);
        if (obj == null)
            obj = Resources.Load(materialPath);

        if (obj != null) {
            // Instantiate returns a copy, so changes to the cached material leave the loaded asset
            // untouched.
            material = UnityEngine.Object.Instantiate(obj) as Material;
        }

        if (material != null) {
            cachedMaterials[materialPath] = material;
            return material;
        }
        else
            Debug.LogError("Unable to load material " + materialPath);

        return null;
    }
}
}
