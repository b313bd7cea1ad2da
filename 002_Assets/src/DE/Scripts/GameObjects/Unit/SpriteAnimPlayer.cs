using Priralin;
using UnityEngine;

/// <summary>
/// Plays sprite animations whose frames are sprites of a texture atlas.
///
/// Naming scheme of the frame sprites (base name: e.g. the unit's spreadsheet row "spritePrefix"):
///   an animation without facings:  [base]_[anim]_[frame]       e.g. mortar_l_1_0000, grenade_roll_0003
///   an animation with facings:     [base]_[anim]_[facing]_[frame]  e.g. soldier_move_ne_0000, soldier_move_se_0000
/// [frame] counts up from 0000 (4 digits) with no gap; [facing] is "ne" or "se": an animation with facings has
/// both. The NW and SW facings show the NE and SE frames mirrored (flipHorizontally).
/// A frame is shown for its sprite's durationFrames updates (at least 1) and plays its sprite's audioClipId when
/// it comes up. Animations loop, unless the tags of their last frame contain "end": then they stop on it.
/// </summary>
public class SpriteAnimPlayer {

    public delegate int PlayAudioClipFunc( string audioClipId, DEObject o );

    public static PlayAudioClipFunc playAudioClipFunc;

    public SpriteAnimData data;
    public string currentAnimName;
    public Facing currentAnimFacing = Facing.None;
    public bool isAnimLooping;

    UISprite[] frames;
    int frameNumber;
    int frameUpdates;
    bool frameAudioPlayed;

    public static SpriteAnimPlayer Create( string atlasPath, string baseName ) {
        SpriteAnimPlayer player = new SpriteAnimPlayer();
        player.data = SpriteAnimData.Get( atlasPath, baseName );
        return player;
    }

    public bool flipHorizontally {
        get {
            return currentAnimFacing == Facing.NW || currentAnimFacing == Facing.SW;
        }
    }

    public static Facing FacingFromDirection( Vector2 direction ) {
        if( Mathf.Abs( direction.x ) >= Mathf.Abs( direction.y ) ) {
            return direction.x >= 0 ? Facing.NE : Facing.SW;
        }
        return direction.y >= 0 ? Facing.SE : Facing.NW;
    }

    public bool HasAnim( string animName ) {
        return data.GetFrames( animName, Facing.None ) != null || data.GetFrames( animName, Facing.SE ) != null;
    }

    // Each SetAnim starts the animation at its first frame and returns false if the atlas has no such animation.
    // An animation asked for with a facing and only drawn without (or the other way round) is played as drawn.
    public bool SetAnim( string animName ) {
        return SetAnimWithDefaultLoop( animName, currentAnimFacing );
    }

    public bool SetAnim( string animName, Vector2 direction ) {
        return SetAnimWithDefaultLoop( animName, FacingFromDirection( direction ) );
    }

    public bool SetAnim( string animName, bool loop ) {
        return SetAnim( animName, currentAnimFacing, loop );
    }

    public bool SetAnim( string animName, Facing facing, bool loop ) {
        UISprite[] animFrames = data.GetFrames( animName, facing );
        if( animFrames == null ) {
            facing = facing == Facing.None ? Facing.SE : Facing.None;
            animFrames = data.GetFrames( animName, facing );
        }
        if( animFrames == null ) {
            return false;
        }

        currentAnimName = animName;
        currentAnimFacing = facing;
        isAnimLooping = loop;
        frames = animFrames;
        SetFrameNumber( 0 );
        return true;
    }

    bool SetAnimWithDefaultLoop( string animName, Facing facing ) {
        if( !SetAnim( animName, facing, true ) ) {
            return false;
        }
        string lastTags = frames[ frames.Length - 1 ].tags;
        isAnimLooping = lastTags == null || !lastTags.Contains( "end" );
        return true;
    }

    // Turns the current animation (if it has facings) to face a direction, keeping its frame.
    public void UpdateFacing( Vector2 direction ) {
        if( currentAnimFacing == Facing.None || direction.sqrMagnitude < 0.000001f ) {
            return;
        }
        currentAnimFacing = FacingFromDirection( direction );
        frames = data.GetFrames( currentAnimName, currentAnimFacing );
    }

    public void Update( DEObject o ) {
        if( frames == null ) {
            return;
        }

        UISprite frame = frames[ frameNumber ];
        if( !frameAudioPlayed ) {
            frameAudioPlayed = true;
            if( playAudioClipFunc != null && frame.audioClipId != null && frame.audioClipId.Length > 0 ) {
                playAudioClipFunc( frame.audioClipId, o );
            }
        }

        frameUpdates++;
        if( frameUpdates >= Mathf.Max( 1, frame.durationFrames ) && ( isAnimLooping || frameNumber < frames.Length - 1 ) ) {
            SetFrameNumber( frameNumber + 1 );
        }
    }

    public UISprite GetCurrentFrame() {
        return frames != null ? frames[ frameNumber ] : null;
    }

    public int GetCurrentFrameNumber() {
        return frameNumber;
    }

    public int GetCurrentAnimTotalFrames() {
        return frames != null ? frames.Length : 0;
    }

    // Jumps to a frame of the current animation: past the end it wraps round when looping, else stops on the last.
    public void SetFrameNumber( int number ) {
        if( frames == null ) {
            return;
        }
        frameNumber = isAnimLooping ? ( ( number % frames.Length ) + frames.Length ) % frames.Length : Mathf.Clamp( number, 0, frames.Length - 1 );
        frameUpdates = 0;
        frameAudioPlayed = false;
    }
}
