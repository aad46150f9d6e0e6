/*
 * Draws a texture over the container's unit square as a single quad, once per pass of
 * BorderMaterial. The TexRect setter precomputes the corner texture coordinates that Draw reads,
 * so TexRect must be set before Draw.
 */
using UnityEngine;
using System.Xml.Serialization;

[XmlRoot("GuiTextureContent")]
public class TextureGuiContent : GuiContent
{
    private Rect texRect;
    private Vector3[] texCoords;
    [XmlIgnore]
    public Texture2D Texture;

    [XmlIgnore] public Material BorderMaterial;
    [XmlIgnore] public Material FillMaterial;
    
    public Rect TexRect
    {
        get { return texRect; }
        set
        {
            texRect = value;
            // Corner i pairs with standardQuad[i]. For example, texRect (0,0,1,1) puts texture y 0
            // at the quad's top edge (vertex y 1), so texture y runs opposite to vertex y.
            texCoords = new Vector3[] 
            {
                new Vector3(texRect.xMin, texRect.yMin, 0),
                new Vector3(texRect.xMax, texRect.yMin, 0),
                new Vector3(texRect.xMax, texRect.yMax, 0),
                new Vector3(texRect.xMin, texRect.yMax, 0),
            };
        } 
    }

    public override void Draw()
    {
        BorderMaterial.mainTexture = Texture;
        
        GL.LoadOrtho();
        GL.MultMatrix(Container.Transform);

        // Vertices are emitted once per material pass, each pass in its own GL.Begin/End block.
        for (int pass = 0; pass < BorderMaterial.passCount; ++pass)
        {
            BorderMaterial.SetPass(pass);
            GL.Begin(GL.QUADS);

            for (int i = 0; i < 4; ++i)
            {
                GL.TexCoord(texCoords[i]);
                GL.Color(Color.gray);
                GL.Vertex(standardQuad[i]);
            }
            GL.End();
        }
    }


}
