/*
 * Draws a nine-slice frame in the container's unit square with GL immediate mode. It draws four
 * fixed corner tiles, top and bottom edges tiled along x, left and right edges tiled along y, and
 * a centre fill tiled in both directions. Draw first turns texture-space sizes into unit-square
 * sizes, using the container's on-screen aspect so the border has the same pixel thickness on
 * every side. Full tiles are emitted in loops, and each row or column ends with one partial tile
 * whose texture span is shortened in proportion. Border pieces use BorderMaterial and the fill
 * uses FillMaterial, each emitted once per pass of its material.
 */
using UnityEngine;

public class ScalableTextureGuiContent : TextureGuiContent
{
    public float BorderSizeTex; // size in the texture in pixels (texture should be square)
    public float BorderVerticalRepeatTex; // repeat in the texture in pixels (these can and will vary in most textures)
    public float BorderHorizontalRepeatTex;

    public float FillVerticalRepeatTex;
    public float FillHorizontalRepeatTex;

    public Vector2 LeftBorderPosTex;
    public Vector2 RightBorderPosTex;
    public Vector2 TopBorderPosTex;
    public Vector2 BottomBorderPosTex;

    public Vector2 TopLeftCornerPosTex;
    public Vector2 TopRightCornerPosTex;
    public Vector2 BottomLeftCornerPosTex;
    public Vector2 BottomRightCornerPosTex;

    public Vector2 FillPosTex;

    

    public float BorderWidth; // size of border in GUI as fraction of width (height would be height fraction, BorderWidth * containerheight/containerwidth)

    /// <summary>
    /// Scratch values in the container's unit square. Every Draw recomputes them from the Tex
    /// fields and the current screen size.
    /// </summary>
    float BorderVerticalRepeat; 
    float BorderHorizontalRepeat;
    float FillVerticalRepeat;
    float FillHorizontalRepeat;

    float BorderHeight;

    /// <summary>
    /// Emits one quad from top-left clockwise to bottom-left, with texture y rising with vertex y
    /// and every vertex tinted gray. It must be called between GL.Begin(GL.QUADS) and GL.End.
    /// </summary>
    private void drawQuad(float vxMin, float vyMin, float vxMax, float vyMax, float txMin, float tyMin, float txMax, float tyMax)
    {
        GL.TexCoord2(txMin, tyMax);
        GL.Color(Color.gray);
        GL.Vertex3(vxMin, vyMax, 0);

        GL.TexCoord2(txMax, tyMax);
        GL.Color(Color.gray);
        GL.Vertex3(vxMax, vyMax, 0);

        GL.TexCoord2(txMax, tyMin);
        GL.Color(Color.gray);
        GL.Vertex3(vxMax, vyMin, 0);

        GL.TexCoord2(txMin, tyMin);
        GL.Color(Color.gray);
        GL.Vertex3(vxMin, vyMin, 0);

    }

    public override void Draw()
    {
        // width and height of element on screen (stretching takes place)
        float elemScreenWidth = Container.Transform.MultiplyVector(new Vector3(1.0f, 0.0f, 0.0f)).magnitude;
        float elemScreenHeight = Container.Transform.MultiplyVector(new Vector3(0.0f, 1.0f, 0.0f)).magnitude;

        // Treats the transformed unit lengths as fractions of the screen's width and height to get
        // the element's size in pixels.
        float screenPixelWidth = elemScreenWidth * UnityEngine.Screen.width;
        float screenPixelHeight = elemScreenHeight * UnityEngine.Screen.height;

        float screenAspect = screenPixelWidth / screenPixelHeight;

        // This keeps the border equally thick in pixels on all sides. Example: an element 400 by
        // 100 pixels with BorderWidth 0.05 gets a border 20 pixels wide, and BorderHeight = 0.05 *
        // 4 = 0.2, which is also 20 of the 100 pixels.
        BorderHeight = BorderWidth * (screenAspect);

        // One edge tile gets the same texel-to-unit ratio as a corner, which maps BorderSizeTex
        // onto BorderWidth. Example: BorderSizeTex 16, BorderHorizontalRepeatTex 32 and
        // BorderWidth 0.05 give a tile 0.1 long.
        BorderHorizontalRepeat = BorderHorizontalRepeatTex / BorderSizeTex * BorderWidth;
        BorderVerticalRepeat = BorderVerticalRepeatTex / BorderSizeTex * BorderHeight;

        // The fill is scaled by the corner's ratio too, so fill texels appear at the same density
        // as border texels.
        FillHorizontalRepeat = FillHorizontalRepeatTex / BorderSizeTex * BorderWidth;
        FillVerticalRepeat = FillVerticalRepeatTex / BorderSizeTex * BorderHeight;

        // Every sampled rectangle is inset by this amount on each side, which keeps samples away
        // from the edges of its tile in the texture.
        float offset = 1.0f / 512.0f; 


        BorderMaterial.mainTexture = Texture;
        
        // LoadOrtho maps 0..1 to the screen, and multiplying by the container's transform lets
        // every quad below be given in the container's unit square.
        GL.LoadOrtho();
        GL.MultMatrix(Container.Transform);

        // Every quad is re-emitted for each material pass, each pass in its own Begin/End block.
        for (int pass = 0; pass < BorderMaterial.passCount; ++pass)
        {
            BorderMaterial.SetPass(pass);
            GL.Begin(GL.QUADS);
            // BORDER START

            drawQuad(0, 
                     0,
                     BorderWidth,
                     BorderHeight,
                     BottomLeftCornerPosTex.x + offset, BottomLeftCornerPosTex.y + offset, 
                     BottomLeftCornerPosTex.x - offset + BorderSizeTex, BottomLeftCornerPosTex.y - offset + BorderSizeTex);

            // Each corner fills a BorderWidth by BorderHeight cell at one corner of the unit
            // square and samples a BorderSizeTex square starting at its texture position.
            drawQuad(0,
                     1.0f - BorderHeight,
                     BorderWidth,
                     1.0f,
                     TopLeftCornerPosTex.x + offset, TopLeftCornerPosTex.y + offset,
                     TopLeftCornerPosTex.x - offset + BorderSizeTex, TopLeftCornerPosTex.y - offset + BorderSizeTex);


            drawQuad(1.0f - BorderWidth,
                     0,
                     1.0f,
                     BorderHeight,
                     BottomRightCornerPosTex.x + offset, BottomRightCornerPosTex.y + offset,
                     BottomRightCornerPosTex.x - offset + BorderSizeTex, BottomRightCornerPosTex.y - offset + BorderSizeTex);


            drawQuad(1.0f - BorderWidth,
                     1.0f - BorderHeight,
                     1.0f,
                     1.0f,
                     TopRightCornerPosTex.x + offset, TopRightCornerPosTex.y + offset,
                     TopRightCornerPosTex.x - offset + BorderSizeTex, TopRightCornerPosTex.y - offset + BorderSizeTex);

            // horizontal borders top and bottom
            float nrOfHRepeats = (1.0f - BorderWidth - BorderWidth) / BorderHorizontalRepeat;
            // Counts the edge tiles that fit between the corners. Example: BorderWidth 0.05 and a
            // repeat of 0.2 give 0.9 / 0.2 = 4.5, which means 4 full tiles and a remainder of 0.5.
            int nrOfFullHRepeats = (int)nrOfHRepeats;
            float restOfHorzBorderRelWidth = nrOfHRepeats - nrOfFullHRepeats;

            for (int repeatIndex = 0; repeatIndex < nrOfFullHRepeats; ++repeatIndex)
            {
                // The bottom and top tiles advance together by BorderHorizontalRepeat. Each
                // samples BorderHorizontalRepeatTex along x and BorderSizeTex along y.
                drawQuad(BorderWidth + (repeatIndex) * BorderHorizontalRepeat, 0,
                         BorderWidth + (repeatIndex + 1) * BorderHorizontalRepeat, BorderHeight,
                         BottomBorderPosTex.x + offset, BottomBorderPosTex.y + offset,    
                         BottomBorderPosTex.x - offset + BorderHorizontalRepeatTex, BottomBorderPosTex.y - offset + BorderSizeTex);

                drawQuad(BorderWidth + (repeatIndex) * BorderHorizontalRepeat, 1 - BorderHeight,
                         BorderWidth + ((repeatIndex + 1)) * BorderHorizontalRepeat, 1,
                         TopBorderPosTex.x + offset, TopBorderPosTex.y + offset,
                         TopBorderPosTex.x - offset + BorderHorizontalRepeatTex, TopBorderPosTex.y - offset + BorderSizeTex);
            }

            // The partial tile starts after the last full tile and ends at 1 - BorderWidth, and
            // its texture width is scaled by the remainder. In the example above it spans 0.85 to
            // 0.95 and samples half a tile. A remainder of 0 gives a zero-width quad.
            drawQuad(BorderWidth + (nrOfFullHRepeats) * BorderHorizontalRepeat, 0,
                     1 - BorderWidth, BorderHeight,
                     BottomBorderPosTex.x + offset, BottomBorderPosTex.y + offset,
                     BottomBorderPosTex.x - offset + BorderHorizontalRepeatTex * restOfHorzBorderRelWidth, BottomBorderPosTex.y - offset + BorderSizeTex);

            drawQuad(BorderWidth + (nrOfFullHRepeats) * BorderHorizontalRepeat, 1 - BorderHeight,
                     1 - BorderWidth, 1,
                     TopBorderPosTex.x + offset, TopBorderPosTex.y + offset,
                     TopBorderPosTex.x - offset + BorderHorizontalRepeatTex * restOfHorzBorderRelWidth, TopBorderPosTex.y - offset + BorderSizeTex);


            // vertical borders left and right

            float nrOfVRepeats = (1.0f - BorderHeight - BorderHeight) / BorderVerticalRepeat;
            // Works like the horizontal count, with BorderHeight at both ends and
            // BorderVerticalRepeat as the tile height.
            int nrOfFullVRepeats = (int)nrOfVRepeats;
            float restOfVertBorderRelHeight = nrOfVRepeats - nrOfFullVRepeats;

            for (int repeatIndex = 0; repeatIndex < nrOfFullVRepeats; ++repeatIndex)
            {
                drawQuad(0,  BorderHeight + repeatIndex * BorderVerticalRepeat, 
                         BorderWidth, BorderHeight + (repeatIndex + 1) * BorderVerticalRepeat,
                         LeftBorderPosTex.x + offset, LeftBorderPosTex.y + offset,
                         LeftBorderPosTex.x - offset + BorderSizeTex, LeftBorderPosTex.y - offset + BorderVerticalRepeatTex);

                drawQuad(1.0f - BorderWidth, BorderHeight + repeatIndex * BorderVerticalRepeat,
                         1, BorderHeight + (repeatIndex + 1) * BorderVerticalRepeat,
                         RightBorderPosTex.x + offset, RightBorderPosTex.y + offset,
                         RightBorderPosTex.x - offset + BorderSizeTex, RightBorderPosTex.y - offset + BorderVerticalRepeatTex);
            }

            // remaining part of the last vertical repeat
            drawQuad(0, BorderHeight + (nrOfFullVRepeats ) * BorderVerticalRepeat,
                     BorderWidth, 1 - BorderHeight,
                     LeftBorderPosTex.x + offset, LeftBorderPosTex.y + offset,
                     LeftBorderPosTex.x - offset + BorderSizeTex, LeftBorderPosTex.y - offset + BorderVerticalRepeatTex * restOfVertBorderRelHeight);

            drawQuad(1.0f - BorderWidth, BorderHeight + (nrOfFullVRepeats) * BorderVerticalRepeat,
                     1, 1 - BorderHeight,
                     RightBorderPosTex.x + offset, RightBorderPosTex.y + offset,
                     RightBorderPosTex.x - offset + BorderSizeTex, RightBorderPosTex.y - offset + BorderVerticalRepeatTex * restOfVertBorderRelHeight);
            GL.End();
        }

        // The fill goes in its own Begin/End blocks because it uses its own material and passes.
        FillMaterial.mainTexture = Texture;
        for (int pass = 0; pass < FillMaterial.passCount; ++pass)
        {
            FillMaterial.SetPass(pass);
            GL.Begin(GL.QUADS);
            // FILL START

            float nrOfHRepeatsFill = (1.0f - BorderWidth - BorderWidth) / FillHorizontalRepeat;
            // The fill area is the unit square minus the border on each side, divided into whole
            // tiles plus a fractional remainder in each direction.
            int nrOfFullHRepeatsFill = (int)nrOfHRepeatsFill;
            float restOfHorzRelWidth = nrOfHRepeatsFill - nrOfFullHRepeatsFill;

            float nrOfVRepeatsFill = (1.0f - BorderHeight - BorderHeight) / FillVerticalRepeat;
            int nrOfFullVRepeatsFill = (int)nrOfVRepeatsFill;
            float restOfRelHeight = nrOfVRepeatsFill - nrOfFullVRepeatsFill;

            // Each full row gets its full-width tiles and then one tile narrowed to the horizontal
            // remainder.
            for (int repeatIndexV = 0; repeatIndexV < nrOfFullVRepeatsFill; ++repeatIndexV)
            {
                for (int repeatIndexH = 0; repeatIndexH < nrOfFullHRepeatsFill; ++repeatIndexH)
                {
                    drawQuad(BorderWidth + (repeatIndexH) * FillHorizontalRepeat, BorderHeight + repeatIndexV * FillVerticalRepeat,
                             BorderWidth + (repeatIndexH + 1) * FillHorizontalRepeat, BorderHeight + (repeatIndexV + 1) * FillVerticalRepeat,
                             FillPosTex.x + offset, FillPosTex.y + offset,
                             FillPosTex.x - offset + FillHorizontalRepeatTex, FillPosTex.y - offset + FillVerticalRepeatTex);
                }

                drawQuad(BorderWidth + (nrOfFullHRepeatsFill) * FillHorizontalRepeat, BorderHeight + repeatIndexV * FillVerticalRepeat,
                         1 - BorderWidth, BorderHeight + (repeatIndexV + 1) * FillVerticalRepeat,
                         FillPosTex.x + offset, FillPosTex.y + offset,
                         FillPosTex.x - offset + FillHorizontalRepeatTex * restOfHorzRelWidth, FillPosTex.y - offset + FillVerticalRepeatTex);

            }

            // The top row, shortened to the vertical remainder, repeats the full-width tiles with
            // a shortened texture height.
            for (int repeatIndexH = 0; repeatIndexH < nrOfFullHRepeatsFill; ++repeatIndexH)
            {
                
                drawQuad(BorderWidth + (repeatIndexH) * FillHorizontalRepeat, BorderHeight + (nrOfFullVRepeatsFill) * FillVerticalRepeat,
                         BorderWidth + (repeatIndexH + 1) * FillHorizontalRepeat, 1 - BorderHeight, 
                         FillPosTex.x + offset, FillPosTex.y + offset,
                         FillPosTex.x - offset + FillHorizontalRepeatTex, FillPosTex.y - offset + FillVerticalRepeatTex * restOfRelHeight); 


            }

            // The last tile, in the top-right of the fill, is shortened in both directions.
            drawQuad(BorderWidth + (nrOfFullHRepeatsFill) * FillHorizontalRepeat, BorderHeight + (nrOfFullVRepeatsFill) * FillVerticalRepeat,
                         1 - BorderWidth, 1 - BorderHeight, 
                         FillPosTex.x + offset, FillPosTex.y + offset,
                         FillPosTex.x - offset + FillHorizontalRepeatTex * restOfHorzRelWidth, FillPosTex.y - offset + FillVerticalRepeatTex * restOfRelHeight);

            GL.End();
        }
    }

}
