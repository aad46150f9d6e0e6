/*
 * Builds a tree of GUI rectangles, each placed in its parent's unit square. Each element's local
 * matrix comes from its position, size, rotation and alignment point, and its world matrix is the
 * parent's world matrix times the local one. Both matrices are cached and rebuilt lazily: changing
 * a layout property or reparenting only marks this element and its descendants as stale, and the
 * next Transform read recomputes the matrix and raises OnTransformChanged. Draw walks the tree,
 * drawing each element's content before its children. The mouse handlers pass one point down the
 * whole tree, let the children handle it first, and map the point into each element's unit square
 * to hit-test it and raise press, release and click events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuiElement
{
    public object UserData;
    
    public const int SupportedMouseButtons = 3;
    protected Vector2 positionRelParent;
    protected Vector2 sizeRelParent;
    protected Vector2 alignmentPointLocal; // 0 .. 0 bottom left,
                                        // 0.5 .. 0.5 center,
    protected float angleDegrees; // +counterclockwise


    /// <summary>
    /// Cached matrices, each with a validity flag. localTransform depends only on this element's
    /// layout fields, while transform also depends on every ancestor, so the two caches are
    /// invalidated separately.
    /// </summary>
    protected Matrix4x4 localTransform;
    protected bool localTransformValid;
    protected Matrix4x4 transform;
    protected bool transformValid;

    protected GuiElement parent;
    protected List<GuiElement> children;

    /// <summary>
    /// One flag per mouse button. It is set when a press lands on this element itself rather than
    /// on a child, and it is cleared by any release of that button. btn must be 0 to 2, or indexing
    /// throws.
    /// </summary>
    protected bool[] isPressed;
    protected Vector3 mousePos;
    

    // .. modifies transform of this and all children
    public float AngleDegrees
    {
        get { return angleDegrees; }
        set { 
            angleDegrees = value;
            invalidateLocalTransform();
        }
     }



    /// <summary>
    /// GuiElement that holds this as its child, is null for root
    /// </summary>
    public GuiElement Parent { get { return parent; } }

    /// <summary>
    /// Offset relative parents coordinate system (0.5 is center, 1.0 is border)
    /// </summary>
    public Vector2 PositionRelParent
    {
        get { return positionRelParent; }
        set { 
            positionRelParent = value;
            invalidateLocalTransform();
        }
    }

    /// <summary>
    /// Size relative to parents coordinate system (1.0 is parents width/height)
    /// </summary>
    public Vector2 SizeRelParent
    {
        get { return sizeRelParent; }
        set { 
            sizeRelParent = value;
            invalidateLocalTransform();
        }
    }



    public Vector2 AlignmentPointLocal
    {
        get { return alignmentPointLocal; }
        set { 
            alignmentPointLocal = value;
            invalidateLocalTransform();
        }
     }

    public Matrix4x4 LocalTransform
    {
        get
        {
            if (!localTransformValid)
                calculateLocalTransform();

            return localTransform;
        }
    }

    public Matrix4x4 Transform
    {
        get
        {
            if (!transformValid)
                calculateTransform();

            return transform;
        }
    }

    public GuiContent Content
    {
        get { return content; }
        set
        {
            content = value;
            // Attaching the content runs its onContainerChanged hook; text content, for example,
            // subscribes to this element's transform changes and re-measures itself.
            content.Container = this;
        }
    }




    protected GuiContent content;

    public List<GuiElement> Children { get { return children; } }


    public event MouseButtonEventHandler OnMouseDown;
    public event MouseButtonEventHandler OnMouseUp;
    public event MouseButtonEventHandler OnClicked;


    public GuiElement()
    {
        children = new List<GuiElement>();
        isPressed = new bool[SupportedMouseButtons];

        Visible = true;
    }

    public string Name { get; set; }
    public bool Visible { get; set; }

    public void AddChild(GuiElement child)
    {
        children.Add(child);
        child.parent = this;
        // The child's world transform depends on its new parent, so the child and its whole
        // subtree are marked stale.
        child.invalidateTransform();
    }

    public void RemoveChild(GuiElement child)
    {
        children.Remove(child);
        child.parent = null;
        child.invalidateTransform();
    }

    public void RemoveAllChildren()
    {
        // Iterates over a copy, because RemoveChild shrinks the list being walked.
        foreach (var child in children.ToArray())
            RemoveChild(child);
    }

    protected void invalidateTransform()
    {
        // This only clears flags down the subtree and recomputes nothing. OnTransformChanged fires
        // for an element only when its Transform is next read.
        transformValid = false;

        foreach (var child in children)
            child.invalidateTransform();
    }

    protected void invalidateLocalTransform()
    {
        // A layout change alters this element's local matrix, and through it the world matrix of
        // every descendant.
        localTransformValid = false;
        invalidateTransform();
    }

    public void InvalidateLocalTransform()
    {
        invalidateLocalTransform();
    }

    public event EventHandler OnTransformChanged;

    protected virtual void calculateTransform()
    {
        // Reading parent.Transform may recompute stale ancestors first, so a stale chain is
        // rebuilt from the top down on demand.
        Matrix4x4 parentTransform = parent == null ? Matrix4x4.identity : parent.Transform;
        transform = parentTransform * LocalTransform;
        transformValid = true;
        raiseOnTransformChanged();
    }

    protected void raiseOnTransformChanged()
    {
        if (OnTransformChanged != null)
            OnTransformChanged(this, null);
    }

    protected virtual void calculateLocalTransform()
    {
        Matrix4x4 t1 = Matrix4x4.TRS(new Vector3(positionRelParent.x, positionRelParent.y, 0.0f),
            Quaternion.identity, Vector3.one);


        Matrix4x4 s = Matrix4x4.Scale(new Vector3(sizeRelParent.x, sizeRelParent.y, 1.0f));

        Matrix4x4 t2 = Matrix4x4.TRS(new Vector3(-alignmentPointLocal.x, -alignmentPointLocal.y, 0.0f),
            Quaternion.identity, Vector3.one);

        Matrix4x4 r = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angleDegrees), Vector3.one);
        
        // Applied to a point from right to left, the matrices shift the alignment point to the
        // origin, rotate about it, scale, and then move to the position. Example with position
        // (0.5,0.5), size (0.2,0.1), alignment (0.5,0.5) and angle 0: corner (0,0) goes to
        // (-0.5,-0.5), then (-0.1,-0.05), then (0.4,0.45), and corner (1,1) ends at (0.6,0.55).
        // Because rotation happens before scaling, a rotated element with unequal size components
        // becomes a parallelogram.
        localTransform = t1 * s * r * t2;

        localTransformValid = true;
    }

    protected virtual void draw()
    {

    }

    public void Draw()
    {
        // An invisible element hides its whole subtree. Its content is drawn before its children.
        if (!Visible)
            return;

        if (Content != null)
            Content.Draw();

        foreach (var child in children)
            child.Draw();
    }

    public bool IsInsideLocal(Vector3 pos)
    {
        // The unit square is half-open, so an x or y of exactly 1.0 counts as outside.
        return pos.x >= 0.0f && pos.x < 1.0f && pos.y >= 0.0f && pos.y < 1.0f;
    }

    // pos .. in parent (or screen) space
    public bool HandleMouseDown(int btn, Vector3 pos)
    {
        if (!Visible)
            return false;

        Matrix4x4 parentTransform = parent == null ? Matrix4x4.identity : parent.Transform;

        // first let children handle the event

        bool childHandled = false;
        // Every child gets the press even after another child has taken it, so overlapping
        // children can all react. The list is copied in case a handler changes it. This element
        // tests itself only if no child took the press.
        foreach (var child in children.ToArray())
            if (child.HandleMouseDown(btn, pos))
                childHandled = true;

        if (childHandled)
            return true;

        // This is (parent * local) inverted, which equals Transform.inverse. It maps pos into this
        // element's unit square.
        Vector3 localPos = (LocalTransform.inverse * parentTransform.inverse).MultiplyPoint3x4(pos);

        if (IsInsideLocal(localPos))
        {
            if (OnMouseDown != null)
                OnMouseDown(this, btn, localPos, false);
            isPressed[btn] = true;
            return true;
        }

        return false;
    }

    public bool HandleMouseUp(int btn, Vector3 pos)
    {
        if (!Visible)
            return false;

        Matrix4x4 parentTransform = parent == null ? Matrix4x4.identity : parent.Transform;

        bool childHandled = false;
        foreach (var child in children.ToArray()) // copy, because onclick events may remove childs
            if (child.HandleMouseUp(btn, pos))
                childHandled = true;

        // A release anywhere ends the press, so a later release alone does not count as a click.
        bool wasPressed = isPressed[btn];
        isPressed[btn] = false;

        // When a child took the release, this element raises no events, but its press flag has
        // already been cleared above.
        if (childHandled)
            return true;

        Vector3 localPos = (LocalTransform.inverse * parentTransform.inverse).MultiplyPoint3x4(pos);
        if (IsInsideLocal(localPos))
        {
            if (OnMouseUp != null)
                OnMouseUp(this, btn, localPos,false);

            // A click needs both the earlier press and this release to land on this element itself
            // rather than on a child.
            if (wasPressed)
            {
                if (OnClicked != null)
                    OnClicked(this, btn, localPos, false);
            }
            return true;
        }

        return false;
    }

    public void HandleMouseMove(Vector3 pos)
    {
        if (!Visible)
            return;

        Matrix4x4 parentTransform = parent == null ? Matrix4x4.identity : parent.Transform;

        // The local pointer position is stored on every move, even when the pointer is outside the
        // element.
        mousePos = (LocalTransform.inverse * parentTransform.inverse).MultiplyPoint3x4(pos);

        foreach (var child in children.ToArray())
            child.HandleMouseMove(pos);

        // While any button is held and the pointer is outside, each move raises OnMouseUp once for
        // every button index from 0 to 2, pressed or not. isPressed stays set, so a later release
        // inside still raises OnClicked.
        if (OnMouseUp != null)
        {
            bool wasMouseDown = false;
            for (int i = 0; i < SupportedMouseButtons; ++i)
            {
                if (isPressed[i])
                {
                    wasMouseDown = true;
                    break;
                }
            }

            if (wasMouseDown)
            {
                Vector3 localPos = (LocalTransform.inverse * parentTransform.inverse).MultiplyPoint3x4(pos);

                if (!IsInsideLocal(localPos))
                {
                    for (int i = 0; i < SupportedMouseButtons; ++i)
                        OnMouseUp(this, i, localPos, false);
                }
            }
        }
    }
}
