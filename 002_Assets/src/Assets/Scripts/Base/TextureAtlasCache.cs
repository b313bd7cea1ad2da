using System.Collections.Generic;
using Priralin;

// The texture atlases that game objects name by resource path, loaded (and registered with the UI system, so draw calls
// find them by id) the first time each is asked for.
public static class TextureAtlasCache {
    private static Dictionary<string, UITextureAtlas> atlases = new Dictionary<string, UITextureAtlas>();

    public static UITextureAtlas Get(string atlasPath) {
        UITextureAtlas atlas;
        if (!atlases.TryGetValue(atlasPath, out atlas)) {
            atlas = UISystem.GetAtlasFromPath(atlasPath);
            if (atlas != null) {
                atlases[atlasPath] = atlas;
            }
        }
        return atlas;
    }

    // Forgets every atlas, after an atlas changed on disk.
    public static void Reset() {
        atlases.Clear();
    }
}
