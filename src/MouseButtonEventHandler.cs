/*
 * Callback signature for a mouse button change on a GuiElement, with the button index, local
 * position and pressed state.
 */
using UnityEngine;

public delegate void MouseButtonEventHandler(GuiElement sender, int button, Vector3 localPos, bool down);
