/*
 * Root page whose world transform is a fixed orthographic matrix rather than a product with a
 * parent, so every descendant is laid out in its space. OnScreenResolutionChanged marks the whole
 * tree stale.
 */
using UnityEngine;

public class GuiPage : GuiElement
{
    protected override void calculateTransform()
    {
        transform = Matrix4x4.Ortho(-1.0f, 1.0f, -1.0f, 1.0f, 0.0f, 1000.0f);
        transformValid = true;
        raiseOnTransformChanged();
     }

    protected override void calculateLocalTransform()
    {
        localTransform = Matrix4x4.identity;
        localTransformValid = true;
    }

    public void OnScreenResolutionChanged()
    {
        invalidateTransform();
    }
}
