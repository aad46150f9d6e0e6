/*
 * Lays out and draws multi-line bitmap-font text inside its container's unit square. measure asks
 * FontData to split and measure the text. It sets the vertical scale from TextSize over the font
 * height and the horizontal scale from that divided by the container's on-screen aspect, then
 * places the text block according to the alignment flags. measure reruns when the text, size or
 * alignment change, and whenever the container raises OnTransformChanged, which the content
 * subscribes to on attachment. Draw emits one textured quad per glyph, line by line downward from
 * the block's top edge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;


public class TextGuiContent : GuiContent
{
    public const float Scale = 0.01f;
    
    public Font Font;
    
    /// <summary>
    /// FontData belonging to the font
    /// </summary>
    [XmlIgnore] // handled in prefab 
    public FontData FontData;
    /// <summary>
    /// Color of the text
    /// </summary>
    public Color Color;

    private string text;

    /// <summary>
    /// Text size in pixels at 1024 x 768
    /// </summary>
    private float textSize;

    
    /// <summary>
    /// Lines and their lengths in font units as returned by FontData.Measure, read together by
    /// index in Draw. The constructor makes both empty, so an unmeasured instance draws no lines.
    /// </summary>
    private string[] textLines;
    private float[] textLineLengths;

    private Rect measureBounds; // no offset
    /// <summary>
    /// x is the block's left edge and y its top edge, both in the container's unit square.
    /// </summary>
    private Rect textDrawBounds; // bounds of text
    private Vector2 textDrawOffset; // no offset

    float textYScale;
    float textXScale;
    float drawAspect;

    GuiTextAlignments alignments;
    
    /// <summary>
    /// Text size in pixels at 1024x768
    /// </summary>
    public float TextSize
    {
        get { return textSize; }
        set
        {
            if (Mathf.Abs(textSize - value) < 0.001f) return;
            textSize = value;
            // Scale from font units to unit-square height. FontData must be set before this setter
            // runs, and textYScale stays 0 until TextSize is first set to a nonzero value.
            textYScale = textSize / FontData.Height;

            measure();
        } 
    }

    public string Text
    {
        get { return text; }
        set
        {
            if (string.Equals(text, value)) return;
            text = value;  
            measure();
        }
    }

    public GuiTextAlignments Alignments
    {
        get { return alignments; }
        set { 
            alignments = value;
            measure();
        }
    }




    public TextGuiContent()
    {
        textLines = new string[0];
        textLineLengths = new float[0];
        text = string.Empty;
    }

    /// <summary>
    /// Refreshes content measuring
    /// </summary>
    public void ForceMeasure()
    {
        measure();
    }

    private void measure()
    {
        // Without a container there is no transform to measure against, so the previous layout is
        // kept.
        if (Container == null)
            return;

        float elemScreenWidth = Container.Transform.MultiplyVector(new Vector3(1.0f, 0.0f, 0.0f)).magnitude;
        float elemScreenHeight = Container.Transform.MultiplyVector(new Vector3(0.0f, 1.0f, 0.0f)).magnitude;

        float scrWidth = elemScreenWidth * UnityEngine.Screen.width;
        float scrHeight = elemScreenHeight * UnityEngine.Screen.height;
        drawAspect = scrWidth / scrHeight;

        // This gives glyphs equal pixel scale in both directions. Example: a container 400 by 100
        // pixels has aspect 4, so textXScale is a quarter of textYScale.
        textXScale = textYScale / drawAspect;

        Rect measureBounds;

        // The rectangle is the container's unit square expressed in font units, which is
        // 1/textXScale wide and 1/textYScale tall.
        FontData.Measure(text, new Rect(0.0f, 0.0f, FontData.Height / TextSize * (scrWidth / scrHeight), FontData.Height / TextSize), 
                         out textLines, out textLineLengths, out measureBounds);

        textDrawBounds = new Rect();

        textDrawBounds.width = measureBounds.width * textXScale;
        textDrawBounds.height = measureBounds.height * textYScale;

        // Left is tested before Right and Right before HorizontalCenter, so the first flag present
        // wins. With no horizontal flag, x stays 0.
        if ((alignments & GuiTextAlignments.Left) == GuiTextAlignments.Left)
        {
            textDrawBounds.x = 0;
        }
        else if ((alignments & GuiTextAlignments.Right) == GuiTextAlignments.Right)
        {
            textDrawBounds.x = 1 - textDrawBounds.width;
        }
        else if ((alignments & GuiTextAlignments.HorizontalCenter) == GuiTextAlignments.HorizontalCenter)
        {
           textDrawBounds.x = (1 - textDrawBounds.width) * 0.5f;
        }
        
        if ((alignments & GuiTextAlignments.Bottom) == GuiTextAlignments.Bottom)
        {
            // y is the block's top edge, because Draw steps downward from it. Bottom puts the
            // block at 0 to height, Top hangs it from 1, and VerticalCenter centres it at (1 +
            // height) / 2.
            textDrawBounds.y = textDrawBounds.height;
        }
        else if ((alignments & GuiTextAlignments.Top) == GuiTextAlignments.Top)
        {
            textDrawBounds.y = 1;
        }
        else if ((alignments & GuiTextAlignments.VerticalCenter) == GuiTextAlignments.VerticalCenter)
        {
            textDrawBounds.y = (1 + textDrawBounds.height) * 0.5f;
        }

    }

    protected override void onContainerChanged(GuiElement oldContainer)
    {
        if (oldContainer != null)
            oldContainer.OnTransformChanged -= Container_OnTransformChanged;

        Container.OnTransformChanged += Container_OnTransformChanged;

        measure();
    }

    void Container_OnTransformChanged(object sender, EventArgs e)
    {
        measure();
    }
    public override void Draw()
    {
        if (String.IsNullOrEmpty(Text))
            return;

        // The colour is written to the font's own material on every draw, so each instance sharing
        // a Font sets its colour just before drawing.
        Font.material.color = Color;
        
        GL.LoadOrtho();
        GL.MultMatrix(Container.Transform);

        Dictionary<char, FontData.Glyph> charmap = FontData.GlyphMap;

        for (int pass = 0; pass < Font.material.passCount; ++pass)
        {
            Font.material.SetPass(pass);
            GL.Begin(GL.QUADS);

            float yPos = textDrawBounds.y;


            for (int lineIndex = 0; lineIndex < textLines.Length; ++lineIndex)
            {
                string line = textLines[lineIndex];
                float lineLen = textLineLengths[lineIndex];

                float xPos;

                // Here HorizontalCenter is tested before Right. With Left and HorizontalCenter
                // both set, the block sits at x = 0 and each line is centred within it.
                if ((alignments & GuiTextAlignments.HorizontalCenter) == GuiTextAlignments.HorizontalCenter)
                {
                    xPos = textDrawBounds.x + (textDrawBounds.width - lineLen * textXScale) * 0.5f;
                }
                else if ((alignments & GuiTextAlignments.Right) == GuiTextAlignments.Right)
                {
                    xPos = textDrawBounds.x + textDrawBounds.width - lineLen * textXScale;
                }
                else
                {
                    xPos = textDrawBounds.x;
                }
                

                foreach (char c in line)
                {
                    // Characters with no entry in the glyph map, or with a null glyph, are skipped
                    // without advancing xPos.
                    if (!charmap.ContainsKey(c))
                        continue;

                    FontData.Glyph glyph = charmap[c];
                    if (glyph == null)
                        continue;

                    GL.TexCoord2(glyph.uv.xMin , glyph.uv.yMax );
                    GL.Vertex3(xPos + glyph.vert.xMin * textXScale, yPos+glyph.vert.yMin * textYScale, 0);

                    GL.TexCoord2(glyph.uv.xMax, glyph.uv.yMax);
                    GL.Vertex3(xPos + glyph.vert.xMax * textXScale, yPos+glyph.vert.yMin * textYScale, 0);

                    GL.TexCoord2(glyph.uv.xMax, glyph.uv.yMin);
                    GL.Vertex3(xPos + glyph.vert.xMax * textXScale, yPos+glyph.vert.yMax * textYScale, 0);

                    GL.TexCoord2(glyph.uv.xMin , glyph.uv.yMin );
                    GL.Vertex3(xPos + glyph.vert.xMin * textXScale, yPos+glyph.vert.yMax * textYScale, 0);

                    xPos += glyph.width * textXScale;
                }


                // The line step FontData.Height * textYScale works out to TextSize.
                yPos -= FontData.Height * textYScale;
            }

            GL.End();
        }
    }
}
