/*
 * Draws a control as one textured quad. The UVs and native size come from a sprite found in the
 * texture atlas or, when the info asks for the whole texture, from a sprite built over the draw
 * call's full texture. Redimension and DoPreserveAspect size the control from that sprite. Draw
 * appends four vertices, colours and UVs, plus six indices, to the shared buffers supplied by the
 * caller.
 */
using UnityEngine;

namespace Priralin {
public class UIControl_Sprite : UIControl_Drawable {
    /// <summary>
    /// When set, the quad fades from opaque at its top edge to fully transparent at its bottom
    /// edge.
    /// </summary>
    public bool alphaGradient;

    /// <summary>
    /// Atlas UV rect, refreshed from the sprite whenever SetDimensionsFromSprite finds one.
    /// </summary>
    public Rect uvs;

    public UISprite customSprite;

    public override void Draw(Texture2D texture, UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, UIVEList<int> indices, UIVEList<Color> colors) {
        Rect render = ComputeRenderRect();

        Color color = info.GetColor(Color.white);

        if (!info.hasInnerUVs)
            Draw(render, CalcZOffset(), color, vertices, uvs, indices, colors, this.uvs, info.flipUVsHorizontally, info.flipUVsVertically, alphaGradient);
        else {
            // innerUVs holds fractions of the sprite's UV rect: x and y give the new min corner, z
            // and w the new max. With uvs.x spanning 0.2–0.6, innerUVs.x 0.25 and z 0.75 give
            // 0.3–0.5.
            Vector4 innerUVs = info.innerUVs;

            Rect newUVs = this.uvs;

            newUVs.x = this.uvs.x + (this.uvs.xMax - this.uvs.x) * innerUVs.x;
            newUVs.y = this.uvs.y + (this.uvs.yMax - this.uvs.y) * innerUVs.y;

            newUVs.xMax = this.uvs.x + (this.uvs.xMax - this.uvs.x) * innerUVs.z;
            newUVs.yMax = this.uvs.y + (this.uvs.yMax - this.uvs.y) * innerUVs.w;

            Draw(render, CalcZOffset(), color, vertices, uvs, indices, colors, newUVs, info.flipUVsHorizontally, info.flipUVsVertically, alphaGradient);
        }
    }

    protected static void Draw(Rect dimensions, float zOffset, Color color, UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, UIVEList<int> indices, UIVEList<Color> colors, Rect tcs, bool flipUVsHorizontally, bool flipUVsVertically, bool alphaGradient = false) {
        dimensions = UISystem.MakePixelPerfect(dimensions);

        // Indices are offset by the current vertex count so several quads can share one buffer.
        // All four lists must grow in step, by four entries each per quad.
        int startIndex = vertices.Count;

        // Vertex y grows downward, so the top corners take the smaller y.
        Vector3 topLeft =     new Vector3(dimensions.x, dimensions.y, zOffset);
        Vector3 topRight =    new Vector3(dimensions.x+dimensions.width, dimensions.y, zOffset);
        Vector3 bottomLeft =  new Vector3(dimensions.x, dimensions.y+dimensions.height, zOffset);
        Vector3 bottomRight = new Vector3(dimensions.x+dimensions.width, dimensions.y+dimensions.height, zOffset);

        vertices.Add(topLeft);
        vertices.Add(topRight);
        vertices.Add(bottomLeft);
        vertices.Add(bottomRight);

        if (!alphaGradient) {
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
            colors.Add(color);
        }
        else {
            color.a = 1.0f;
            colors.Add(color);
            colors.Add(color);
            color.a = 0.0f;
            colors.Add(color);
            colors.Add(color);
        }

        // Two triangles, (0,2,1) and (1,2,3), cover the quad with the same winding.
        indices.Add(startIndex + 0);
        indices.Add(startIndex + 2);
        indices.Add(startIndex + 1);

        indices.Add(startIndex + 1);
        indices.Add(startIndex + 2);
        indices.Add(startIndex + 3);

        float leftU = tcs.x;
        // The top of the quad samples tcs.yMax because V grows upward in texture space. Each flip
        // swaps one pair of coordinates.
        float topV = tcs.yMax;
        float rightU = tcs.xMax;
        float bottomV = tcs.y;

        if (flipUVsHorizontally) {
            leftU = tcs.xMax;
            rightU = tcs.x;
        }
        if (flipUVsVertically) {
            topV = tcs.y;
            bottomV = tcs.yMax;
        }

        uvs.Add(new Vector2(leftU, topV));
        uvs.Add(new Vector2(rightU, topV));
        uvs.Add(new Vector2(leftU, bottomV));
        uvs.Add(new Vector2(rightU, bottomV));
    }

    public UISprite GetSprite() {
        // Built once and cached in customSprite, covering UV 0–1 at the texture's pixel size. If
        // the draw call or its texture is missing, this falls back to the atlas lookup.
        if (info.useWholeTexture && customSprite == null) {
            UIControl_DrawCall dc = FindDrawCall();

            if (dc != null) {
                Texture2D texture = dc.texture;

                if (texture != null) {
                    customSprite = new UISprite();

                    customSprite.minx = 0;
                    customSprite.miny = 0;
                    customSprite.maxx = 1;
                    customSprite.maxy = 1;
                    customSprite.originalWidth = texture.width;
                    customSprite.originalHeight = texture.height;
                }
            }
        }

        if (customSprite != null)
            return customSprite;

        UITextureAtlas atlas = GetTextureAtlas();

        if (atlas != null) {
            return atlas.FindSprite(info.spriteId);
        }

        return null;
    }

    void SetDimensionsFromSprite() {
        UISprite sprite = GetSprite();
        if (sprite != null) {
            uvs = sprite.GetUVs();
            height = sprite.originalHeight;
            width = sprite.originalWidth;
        }
    }

    /// <summary>
    /// The sprite's size is applied before base.Redimension. With preserveSpriteDimensions it is
    /// applied again afterwards, so the native size is what remains.
    /// </summary>
    public override void Redimension() {
        SetDimensionsFromSprite();

        base.Redimension();

        if (info.preserveSpriteDimensions)
            SetDimensionsFromSprite();
    }

    public override void DoPreserveAspect() {
        UISprite sprite = GetSprite();

        if (sprite != null) {
            Rect dims = dimensions;

            // If both width and height are given, the width branch runs second on the width just
            // derived from height, so height decides. A 200x100 sprite with height 50 ends at
            // 100x50.
            if (info.height != null) {
                float scale = dims.height / (float)sprite.originalHeight;

                dims.width = (float)sprite.originalWidth * scale;

                dimensions = dims;
            }
            if (info.width != null) {
                float scale = dims.width / (float)sprite.originalWidth;

                dims.height = (float)sprite.originalHeight * scale;

                dimensions = dims;
            }
        }
    }
}
}
