/*
 * Base class for content that a GuiElement draws. Subclasses implement Draw and may override
 * onContainerChanged, which the internal Container setter calls with the previous container after
 * it stores the new one.
 */
using UnityEngine;
using System.Xml.Serialization;

public abstract class GuiContent
{
    private GuiElement container;
    public GuiElement Container
    {
        internal set
        {
            GuiElement old = container;
            container = value;
            // The field is already updated here, so overrides read the new Container and get the
            // old one as an argument, for example to unhook events from it.
            onContainerChanged(old);
        }

        get { return container; }
    }

    protected static readonly Vector3[] standardQuad = new Vector3[] {
            new Vector3(0.0f,1.0f,0),
            new Vector3(1.0f,1.0f,0),
            new Vector3(1.0f,0.0f,0),
            new Vector3(0.0f,0.0f,0)
        };
    protected static readonly Vector3[] standardQuadTex = new Vector3[] {
            new Vector3(0.0f,0.0f,0),
            new Vector3(1.0f,0.0f,0),
            new Vector3(1.0f,1.0f,0),
            new Vector3(0.0f,1.0f,0)
        };

    protected GuiContent()
    {
    }

    protected virtual void onContainerChanged(GuiElement oldContainer)
    {

    }

    public abstract void Draw();

}
