using System.Collections.Generic;
using Priralin;

/// <summary>
/// The animation frames of one base name in one texture atlas (naming scheme: see SpriteAnimPlayer), looked up in
/// the atlas once and cached.
/// </summary>
public class SpriteAnimData
{
    private static Dictionary<string, SpriteAnimData> cache = new Dictionary<string, SpriteAnimData>();

    public readonly string atlasPath;
    public readonly string baseName;

    private Dictionary<string, UISprite[]> frames = new Dictionary<string, UISprite[]>();

    private SpriteAnimData( string atlasPath, string baseName ) {
        this.atlasPath = atlasPath;
        this.baseName = baseName;
    }

    public static SpriteAnimData Get( string atlasPath, string baseName ) {
        string key = atlasPath + "|" + baseName;
        SpriteAnimData data;
        if( !cache.TryGetValue( key, out data ) ) {
            data = new SpriteAnimData( atlasPath, baseName );
            cache.Add( key, data );
        }
        return data;
    }

    // Forgets every frame list, e.g. after the atlases were reloaded.
    public static void ResetCache() {
        cache.Clear();
    }

    // The frames of an animation for a facing (NW and SW use the frames of NE and SE), null if the atlas has none.
    public UISprite[] GetFrames( string animName, Facing facing ) {
        string prefix = baseName + "_" + animName + "_";
        if( facing == Facing.NE || facing == Facing.NW ) {
            prefix += "ne_";
        } else if( facing == Facing.SE || facing == Facing.SW ) {
            prefix += "se_";
        }

        UISprite[] result;
        if( !frames.TryGetValue( prefix, out result ) ) {
            UITextureAtlas atlas = UISystem.GetAtlasFromPath( atlasPath );
            List<UISprite> list = new List<UISprite>();
            UISprite sprite = atlas != null ? atlas.FindSprite( prefix + "0000" ) : null;
            while( sprite != null ) {
                list.Add( sprite );
                sprite = atlas.FindSprite( prefix + list.Count.ToString( "D4" ) );
            }
            result = list.Count > 0 ? list.ToArray() : null;
            frames.Add( prefix, result );
        }
        return result;
    }
}
