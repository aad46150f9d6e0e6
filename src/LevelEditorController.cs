/*
 * Runs an in-game level editor. Each Update maps the mouse to a grid cell through GetTile. A left
 * click then places or erases on the current layer, and a right click starts a column range that
 * follows the mouse and that Insert, Delete or G act on. OnPostRender draws outlines, removal
 * crosses and the goal and length lines with immediate-mode GL. OnGUI draws the level, save, load
 * and play controls, the palette filtered by layer, and the start-position slider. All of these
 * share selectedGridElement, selectedElement, currentLayer and the column range.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class LevelEditorController : MonoBehaviour {

    /// <summary>
    /// Level numbers run from 1; Start clamps this to LevelLogic.LevelCount, and the - and +
    /// buttons keep it within 1..LevelCount.
    /// </summary>
    public int level = 1;
    public Texture SelectionBackground;
    /// <summary>
    /// Pixel width of the right-hand panel; clicks whose mouse x lies beyond Screen.width -
    /// GuiWidth never edit tiles.
    /// </summary>
    public float GuiWidth = 150f;
    /// <summary>
    /// -1 means no column range is active; only selectedStartColumn is tested for that, so
    /// selectedEndColumn may keep an old value.
    /// </summary>
    private int selectedStartColumn = -1;
    private int selectedEndColumn = -1;
    /// <summary>
    /// Shared by the debug label and the slider, which each overwrite all four fields before use.
    /// </summary>
    private Rect guiRect = new Rect();
    private LevelLogic levelLogic;
    private LevelRenderer levelRenderer;
    private PlayerLogic player;
    private BoulderLogic boulder;
    private Vector2 scrollPosition;
    private Material selectedMaterial;
    private LevelElement selectedElement;
    /// <summary>
    /// The cell under the mouse, recomputed at the start of every Update; null when the mouse is
    /// left of the scroll origin or outside rows 0..7.
    /// </summary>
    private GridElement selectedGridElement;
    private Material lineMaterial;
    private Layer currentLayer = Layer.Foreground;
    /// <summary>
    /// Set by GetTile to the fractional row minus 4 and passed to SetItem as the height of a placed
    /// item.
    /// </summary>
    private float currentMouseY;
    private bool isInPlayMode = false;
    /// <summary>
    /// Holds the string returned by SaveLevelToTempFile while play mode runs; Stop hands it back to
    /// LoadLevelFromTempFile.
    /// </summary>
    private string tempLevelFile;

	// Use this for initialization
	void Start () {
        levelRenderer = GetComponent<LevelRenderer>();
        levelLogic = GetComponent<LevelLogic>();
        player = GetComponent<PlayerLogic>();
        boulder = GetComponent<BoulderLogic>();

        // The boulder reacts to goal and death, and collected items are removed from the level
        // data only while in play mode.
        this.player.OnDeath += this.player_OnDeath;
        this.player.OnGoal += this.player_OnGoal;
        this.player.OnItemCollected += this.player_OnItemCollected;
        if(level > LevelLogic.LevelCount)
        {
            this.level = LevelLogic.LevelCount;
        }
        levelLogic.LoadLevel(this.level);

        // Builds the line material from inline ShaderLab source with alpha blending, no depth
        // writes, no culling and bound vertex colours, so GL.Color values show in the lines.
        lineMaterial = new Material("Shader \"Lines/Colored Blended\" {SubShader { Pass { " +
            "    Blend SrcAlpha OneMinusSrcAlpha " +
	        "    ZWrite Off Cull Off Fog { Mode Off } " +
	        "    BindChannels {" +
            "      Bind \"vertex\", vertex Bind \"color\", color }" +
            "} } }");
        // HideAndDontSave keeps the runtime material and its shader out of the hierarchy and out
        // of saved scenes.
        lineMaterial.hideFlags = HideFlags.HideAndDontSave;
        lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        
	}

    void Update()
    {
        // Recomputed before any input handling, because both clicks and the range-tracking branch
        // below read this cell.
        selectedGridElement = GetTile(Input.mousePosition.x, Input.mousePosition.y);

        if (Input.GetMouseButtonDown(0))
        {
            // While a range is active a left click only cancels it and places nothing.
            if (selectedStartColumn > -1)
            {
                selectedStartColumn = -1;
            }
            else if(Input.mousePosition.x <= (Screen.width - GuiWidth))
            {
                SetTileElement();
            }
        }
        else if (Input.GetMouseButtonDown(1))
        {
            // The range starts with zero width at the clicked column and is only started inside
            // the current level length.
            if (selectedGridElement != null && selectedGridElement.TileX < levelLogic.Length && Input.mousePosition.x <= (Screen.width - GuiWidth))
            {
                selectedStartColumn = selectedGridElement.TileX;
                selectedEndColumn = selectedGridElement.TileX;
            }
        }
        else if(selectedGridElement != null)
        {
            if (selectedGridElement.TileX < selectedStartColumn)
            {
                selectedStartColumn = selectedGridElement.TileX;
            }
            else
            {
                selectedEndColumn = Math.Min(selectedGridElement.TileX, levelLogic.Length);
            }
        }

        if (selectedStartColumn > -1)
        {
            if (Input.GetKeyDown(KeyCode.Insert))
            {
                InsertColumns();
            }
            else if (Input.GetKeyDown(KeyCode.Delete))
            {
                DeleteColumns();
            }
            else if (Input.GetKeyDown(KeyCode.G))
            {
                // G puts the goal at the start column and clears the range.
                levelLogic.SetGoal(selectedStartColumn);
                selectedStartColumn = selectedEndColumn = -1;
            }
        }
    }



    void player_OnGoal(object sender, System.EventArgs e)
    {
        boulder.Rollout();
    }

    void player_OnDeath(PlayerLogic sender, PlayerDeathType type)
    {
        boulder.RollAway();
    }

    /// <summary>
    /// The item is removed by its StartX column, which is the key RemoveItem takes.
    /// </summary>
    void player_OnItemCollected(PlayerLogic player, LevelElementReference item)
    {
        if (isInPlayMode)
        {
            levelLogic.RemoveItem(item.StartX);
        }
    }

    /// <summary>
    /// The range width becomes the count. Example: start 5, end 8 inserts 3 columns at index 5.
    /// Only the start is reset, which is enough to end the selection.
    /// </summary>
    private void InsertColumns()
    {
        var amount = selectedEndColumn - selectedStartColumn;
        var index = selectedStartColumn;
        levelLogic.InsertColumns(index, amount);
        selectedStartColumn = -1;
    }

    private void DeleteColumns()
    {
        var amount = selectedEndColumn - selectedStartColumn;
        var index = selectedStartColumn;
        levelLogic.DeleteColumns(index, amount);
        selectedStartColumn = -1;
    }

    /// <summary>
    /// Besides resizing, this moves the goal to newLength minus TilesPerScreenWidth minus one,
    /// truncated toward zero by the int cast.
    /// </summary>
    private void setLevelLength(int newLength)
    {
        levelLogic.SetLevelLength(newLength);
        levelLogic.SetGoal((int)(newLength - LevelRenderer.TilesPerScreenWidth - 1.0f));
    }

    /// <summary>
    /// With no palette element a click erases: by column on the Items layer, otherwise by niveau
    /// and column. With an element selected, the level first grows if the click lies past its end.
    /// Items are then set with the mouse height, and other elements first have every overlapping
    /// element removed.
    /// </summary>
    private void SetTileElement()
    {
        if (selectedGridElement != null)
        {
            if (selectedElement == null)
            {
                if (currentLayer == Layer.Items)
                {
                    levelLogic.RemoveItem(selectedGridElement.TileX);
                }
                else
                {
                    levelLogic.RemoveElement(selectedGridElement.Niveau, selectedGridElement.TileX);
                }
                Debug.Log("No element selected");
            }
            else
            {
                selectedGridElement.Element = selectedElement;
                var tileX = selectedGridElement.TileX;

                // Example: Length 30 and a click at column 34 calls setLevelLength(35), which also
                // moves the goal.
                if (tileX >= levelLogic.Length)
                {
                    setLevelLength(tileX + 1);
                }

                if (currentLayer == Layer.Items)
                {
                    // Holding either Shift truncates the height to a whole row; otherwise the
                    // fractional mouse height is kept.
                    levelLogic.SetItem(tileX, selectedElement, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? (int)currentMouseY : currentMouseY);
                }
                else
                {
                    // Removal uses each overlapping element's own origin from getOverlapping, so a
                    // large element is cleared even when only its edge lies under the new
                    // footprint.
                    var overlapping = getOverlapping(selectedGridElement.TileX, selectedGridElement.Niveau, selectedElement.spanX, selectedElement.spanY);

                    if (overlapping != null)
                    {
                        foreach (var o in overlapping)
                        {
                            levelLogic.RemoveElement(o.Niveau, o.TileX);
                        }
                    }
                    levelLogic.SetElement(selectedGridElement.Niveau, tileX, selectedElement);
                }
            }
        }
        else
        {
            Debug.Log("No grid element selected");
        }
    }

    /// <summary>
    /// LoadOrtho maps 0..1 onto the level viewport, so every drawing helper works in fractions of
    /// the level rectangle. The full-screen viewport is restored afterwards so later rendering is
    /// not clipped.
    /// </summary>
    void OnPostRender()
    {
        GL.Viewport(levelRenderer.levelScreenRect);
        GL.PushMatrix();
        GL.LoadOrtho();
        lineMaterial.SetPass(0);
        DrawSelectedGrid();
        DrawLevelBorders();
        GL.PopMatrix();

        GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// Converts the goal and length columns into viewport x by subtracting the scroll, split into
    /// whole tiles and a remainder, and dividing by TilesPerScreenWidth. Example: scroll 10.25 and
    /// Goal 20 give 9.75 / TilesPerScreenWidth. The goal line is blue and the length line red, each
    /// running the full height.
    /// </summary>
    private void DrawLevelBorders()
    {
        var levelLocalX = levelRenderer.scrollX + levelRenderer.scrollXOffset;
        var localX = (int)levelLocalX;
        var remainder = levelLocalX - localX;

        float goalX = (levelLogic.Goal - localX - remainder) / LevelRenderer.TilesPerScreenWidth;
        float lengthX = (levelLogic.Length - localX - remainder) / LevelRenderer.TilesPerScreenWidth;

        GL.Begin(GL.LINES);

        // The shader source declares one pass, so this loop draws each line once.
        for (var i = 0; i < lineMaterial.passCount; ++i)
        {
            lineMaterial.SetPass(i);
            GL.Color(Color.blue);
            GL.Vertex3(goalX, 0, levelRenderer.levelZ);
            GL.Color(Color.blue);
            GL.Vertex3(goalX, 1, levelRenderer.levelZ);

            lineMaterial.SetPass(i);
            GL.Color(Color.red);
            GL.Vertex3(lengthX, 0, levelRenderer.levelZ);
            GL.Color(Color.red);
            GL.Vertex3(lengthX, 1, levelRenderer.levelZ);
        }

        GL.End();
    }

    /// <summary>
    /// An active column range is drawn alone in green. Otherwise a selected element shows as a
    /// magenta footprint plus red crosses over the elements it would replace. With no element
    /// selected, an empty cell gets a magenta tile, while occupied cells get red crosses over what
    /// the eraser would remove.
    /// </summary>
    private void DrawSelectedGrid()
    {
        if (selectedStartColumn > -1)
        {
            GL.Color(Color.green);
            DrawSelectedColumn();
        }
        else if (selectedGridElement != null)
        {
            GL.Color(Color.magenta);
            if (selectedElement != null)
            {
                DrawLevelElementAt(selectedGridElement.TileX, selectedGridElement.TileY, selectedElement);
            }
            else
            {
                var overlapping = getOverlapping(selectedGridElement.TileX, selectedGridElement.Niveau, 1, 1);

                if (overlapping.Count == 0)
                {
                    // selectedElement is null here, so DrawLevelElementAt draws a single-tile
                    // outline.
                    DrawLevelElementAt(selectedGridElement.TileX, selectedGridElement.TileY, selectedElement);
                }
                else
                {
                    GL.Color(Color.red);
                    foreach (var o in overlapping)
                    {
                        DrawDiagonalElementAt(o.TileX, o.Niveau, o.Element.spanX, o.Element.spanY);
                    }
                }
                return;
            }
            GL.Color(Color.red);
            DrawElementsToRemove(selectedGridElement.TileX, selectedGridElement.Niveau, selectedElement.spanX, selectedElement.spanY);
        }
    }

    private void DrawElementsToRemove(int tileX, Niveau n, int spanX, int spanY)
    {
        var overlapping = getOverlapping(tileX, n, spanX, spanY);
        if(overlapping == null)
        {
            return;
        }
        foreach (var o in overlapping)
        {
            DrawDiagonalElementAt(o.TileX, o.Niveau, o.Element.spanX, o.Element.spanY);
        }
    }

    /// <summary>
    /// Row 0 is the top of the level, y = 1 - (tileY + 1) * TileHeight is the bottom edge of the
    /// row, and background rows draw at row 1. For spans the bottom is lowered by the extra height
    /// so the top edge stays put and the element covers rows tileY..tileY+spanY-1 downward.
    /// Background x divides the scroll by BackgroundFactor.
    /// </summary>
    private void DrawDiagonalElementAt(float tileX, Niveau n, int spanX, int spanY)
    {
        int tileY = (int)n;
        if(n == Niveau.PlaneCount)
        {
            tileY = 1;
        }

        var startX = (tileX - (levelRenderer.scrollX + levelRenderer.scrollXOffset) / (currentLayer == Layer.Background ? LevelRenderer.BackgroundFactor : 1)) * LevelRenderer.TileWidth;
        var startY = 1 - (tileY + 1) * LevelRenderer.TileHeight;
        var sizeY = LevelRenderer.TileHeight;
        var sizeX = LevelRenderer.TileWidth;
        if(spanX > 1 || spanY > 1)
        {
            sizeY *= spanY;
            startY -= sizeY - LevelRenderer.TileHeight;
            sizeX *= spanX;
        }

        GL.Begin(GL.LINES);

        GL.Vertex3(startX, startY, levelRenderer.levelZ);
        GL.Vertex3(startX + sizeX, startY + sizeY, levelRenderer.levelZ);
        GL.Vertex3(startX, startY + sizeY, levelRenderer.levelZ);
        GL.Vertex3(startX + sizeX, startY, levelRenderer.levelZ);

        GL.End();
    }

    /// <summary>
    /// Uses the same geometry as the crosses but draws the four edges. The span is applied only
    /// when selectedElement is set, which is also the element callers pass in, so a null le never
    /// has its span read.
    /// </summary>
    private void DrawLevelElementAt(int tileX, int tileY, LevelElement le)
    {
        var startX = (tileX - (levelRenderer.scrollX + levelRenderer.scrollXOffset) / (currentLayer == Layer.Background ? LevelRenderer.BackgroundFactor : 1)) * LevelRenderer.TileWidth;
        var startY = 1 - (tileY + 1) * LevelRenderer.TileHeight;
        var sizeY = LevelRenderer.TileHeight;
        var sizeX = LevelRenderer.TileWidth;
        if (selectedElement != null)
        {
            sizeY *= le.spanY;
            startY -= sizeY - LevelRenderer.TileHeight;
            sizeX *= le.spanX;
        }

        GL.Begin(GL.LINES);

        GL.Vertex3(startX, startY, levelRenderer.levelZ);
        GL.Vertex3(startX, startY + sizeY, levelRenderer.levelZ);

        GL.Vertex3(startX, startY + sizeY, levelRenderer.levelZ);
        GL.Vertex3(startX + sizeX, startY + sizeY, levelRenderer.levelZ);

        GL.Vertex3(startX + sizeX, startY + sizeY, levelRenderer.levelZ);
        GL.Vertex3(startX + sizeX, startY, levelRenderer.levelZ);

        GL.Vertex3(startX + sizeX, startY, levelRenderer.levelZ);
        GL.Vertex3(startX, startY, levelRenderer.levelZ);

        GL.End();
    }

    /// <summary>
    /// Spans the whole viewport height; x uses the raw scroll with no BackgroundFactor.
    /// </summary>
    private void DrawSelectedColumn()
    {
        var startX = (selectedStartColumn - levelRenderer.scrollX - levelRenderer.scrollXOffset) * LevelRenderer.TileWidth;
        var endX = (selectedEndColumn - levelRenderer.scrollX - levelRenderer.scrollXOffset) * LevelRenderer.TileWidth;
        var startY = 0f;
        var sizeY = 1f;

        GL.Begin(GL.LINES);

        GL.Vertex3(startX, startY, levelRenderer.levelZ);
        GL.Vertex3(startX, startY + sizeY, levelRenderer.levelZ);

        GL.Vertex3(startX, startY + sizeY, levelRenderer.levelZ);
        GL.Vertex3(endX, startY + sizeY, levelRenderer.levelZ);

        GL.Vertex3(endX, startY + sizeY, levelRenderer.levelZ);
        GL.Vertex3(endX, startY, levelRenderer.levelZ);

        GL.Vertex3(endX, startY, levelRenderer.levelZ);
        GL.Vertex3(startX, startY, levelRenderer.levelZ);

        GL.End();
    }

    /// <summary>
    /// The HashSet keeps one entry per element even when a multi-tile element covers several probed
    /// cells. Background and item layers probe a single row, while the foreground probes spanY rows
    /// from niveau. Results sit at each element's StartX and StartY, not at the probed cell. The
    /// list is never null and is empty when nothing overlaps.
    /// </summary>
    private List<GridElement> getOverlapping(int tileX, Niveau niveau, int spanX, int spanY)
    {
        var overlapping = new HashSet<LevelElementReference>();
        var result = new List<GridElement>();
        switch (currentLayer)
        {
            case Layer.Background:
                for (var x = 0; x < spanX; ++x)
                {
                    var element = levelLogic.GetElementReference(Niveau.PlaneCount, tileX + x);
                    if (element != null)
                    {
                        overlapping.Add(element);
                    }
                }
                break;
            case Layer.Foreground:
                for (int y = 0; y < spanY; ++y)
                {
                    // Example: niveau 5 with spanY 3 probes rows 5, 6 and 7, skipping any at or
                    // beyond PlaneCount.
                    var currentNiveau = (Niveau)((int)niveau + y);
                    if ((int)currentNiveau >= (int)Niveau.PlaneCount)
                    {
                        continue;
                    }
                    for (var x = 0; x < spanX; ++x)
                    {
                        var element = levelLogic.GetElementReference(currentNiveau, tileX + x);
                        if (element != null)
                        {
                            overlapping.Add(element);
                        }
                    }
                }
                break;
            case Layer.Items:
                for (var x = 0; x < spanX; ++x)
                {
                    var item = levelLogic.GetElementReference(Niveau.Item, tileX + x);
                    if (item != null)
                    {
                        overlapping.Add(item);
                    }
                }
                break;
        }
        foreach (var o in overlapping)
        {
            result.Add(new GridElement(o.StartX, (Niveau)o.StartY, o.Element));
        }
        return result;
    }

    void OnGUI()
    {
        // Display selected niveau for debugging
        if (selectedGridElement != null)
        {
            guiRect.x = 210f;
            guiRect.y = 50f;
            guiRect.width = 500f;
            guiRect.height = 50f;
            if (selectedStartColumn == -1)
            {
                // Shows the niveau under the cursor, or "All layers" while a column range is
                // active, since column edits touch every layer.
                GUI.Label(guiRect, string.Empty + selectedGridElement.Niveau);
            }
            else
            {
                GUI.Label(guiRect, "All layers");
            }
        }

        DrawElementsGUI();
        DrawLevelSlider();
    }

    /// <summary>
    /// Waits one second, then starts the run only if the player is still standing; Stop cancels
    /// this through StopAllCoroutines.
    /// </summary>
    private IEnumerator PlayInSeconds()
    {
        yield return new WaitForSeconds(1f);
        if (player.state == PlayerState.Standing)
        {
            player.Run();
            boulder.Roll();
        }
    }
    private void DrawLevelSlider()
    {
        this.guiRect.x = 10;
        this.guiRect.y = Screen.height - 30;
        this.guiRect.width = Screen.width - 20;
        this.guiRect.height = 50;

        // Input.mousePosition counts y from the bottom and GUI rectangles count from the top,
        // hence the flip. Hovering over the slider strip clears the palette selection.
        if(this.guiRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
        {
            selectedElement = null;
        }
        // While standing, the slider sets the start x between 2 and Length. The player and boulder
        // are reset on every GUI call so they follow it.
        if (player.state == PlayerState.Standing)
        {


            player.startPositionX = GUI.HorizontalSlider(guiRect, player.startPositionX, 2.0f, levelLogic.Length);
            player.Reset(false);
            boulder.Reset();
        }
    }

    private void DrawElementsGUI()
    {
        GUILayout.BeginHorizontal();
        // The space pushes the layout column into the right-hand panel of width GuiWidth.
        GUILayout.Space(Screen.width - GuiWidth);
        GUILayout.BeginVertical();
        DrawLevelSelectGUI();
        DrawLevelElements();
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }


	
	private void DrawLevelElements() {
        var scrollRectangle = new Rect(Screen.width - GuiWidth, 100, GuiWidth, Screen.height - 150);
        GUI.Box(scrollRectangle, string.Empty);

        // The content area is 300 px wide and ten panel heights tall, with both scrollbars always
        // shown.
        this.scrollPosition = GUI.BeginScrollView(scrollRectangle, this.scrollPosition, new Rect(0, 0, 300, scrollRectangle.height * 10), true, true);

        var x = 10f;
        var y = 10f;

        var elementRectangle = new Rect(x, y, 0, 0);
        var selectionRectangle = new Rect(x, y, 0, 0);
        var selectionMargin = 5;

        foreach (LevelElement element in LevelElement.GetAll().Values)
        {
            // Each palette icon is 50 px per tile of span.
            elementRectangle.width = element.spanX * 50.0f; 
            elementRectangle.height = element.spanY * 50.0f;
            // Categories decide layer membership: "P" never appears, "B" only on Background, "I"
            // only on Items, and the rest only on Foreground.
            if (element.category == "P")
            {
                //PLayer elements are never selectable
                continue;
            }
            if (currentLayer == Layer.Foreground && (element.category == "B" || element.category == "I"))
            {
                // Background elements and items do not belong to the foreground layer
                continue;
            }
            if (currentLayer == Layer.Background && element.category != "B")
            {
                //Only select background with in the background layer
                continue;
            }
            if (currentLayer == Layer.Items && element.category != "I")
            {
                //Only select items with in the item layer
                continue;
            }

            // The highlight texture is drawn 5 px larger on every side before the button so it
            // sits behind the icon.
            if (element == this.selectedElement)
            {
                selectionRectangle = elementRectangle;
                selectionRectangle.x -= selectionMargin;
                selectionRectangle.y -= selectionMargin;
                selectionRectangle.width += 2 * selectionMargin;
                selectionRectangle.height += 2 * selectionMargin;
                GUI.DrawTexture(selectionRectangle, SelectionBackground);

            }
            if (GUI.Button(elementRectangle, string.Empty))
            {
                // Clicking the selected element again deselects it, which turns left clicks into
                // erasing.
                if (element == this.selectedElement)
                {
                    this.selectedElement = null;

                }
                else
                {
                    this.selectedElement = element;
                }
            }


            // The atlas rectangles are stored with negative height, so moving y by that height and
            // negating it gives an equivalent rectangle with positive height.
            var texCoords = element.texCoords;
            texCoords.y += texCoords.height;
            texCoords.height = -texCoords.height;

            GUI.DrawTextureWithTexCoords(elementRectangle, levelRenderer.textures[element.textureId], texCoords);
            // The name label starts at the icon width and fills the rest of the panel; x is then
            // put back to 10 and y moves below the icon plus 5 px.
            elementRectangle.x = elementRectangle.width;
            elementRectangle.width = GuiWidth - elementRectangle.width;
            GUI.Label(elementRectangle, element.name);

            elementRectangle.x = 10;
            elementRectangle.y += elementRectangle.height + 5;
        }

        GUI.EndScrollView();
	}

    private void DrawLevelSelectGUI()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Level: ");
        if (GUILayout.Button("-"))
        {
            if(level > 1)
            {
                level -= 1;
            }
        }
        GUILayout.Label(level.ToString());
        if (GUILayout.Button("+"))
        {
            if(level < LevelLogic.LevelCount)
            {
                level += 1;
            }
        }
        if (GUILayout.Button("Save"))
        {
            levelLogic.SaveLevel(this.level);
        }
        if (GUILayout.Button("Load"))
        {
            levelLogic.LoadLevel(this.level);
        }
        GUILayout.EndHorizontal();
        if(GUILayout.Button(isInPlayMode ? "Stop" : "Play"))
        {
            // Stop cancels a pending start, forces the player to Standing and restores the level
            // saved when play began.
            if (isInPlayMode)
            {
                StopAllCoroutines();
                player.state = PlayerState.Standing;
                levelLogic.LoadLevelFromTempFile(tempLevelFile);
                tempLevelFile = string.Empty;
            }
            else
            {
                tempLevelFile = levelLogic.SaveLevelToTempFile();
                StartCoroutine(PlayInSeconds());
            }
            isInPlayMode = !isInPlayMode;
        }
        GUILayout.BeginHorizontal();
        GUILayout.Label("Layer: ", GUILayout.Width(50));
        if (GUILayout.Button(currentLayer.ToString()))
        {
            // Cycles Foreground, Background, Items and back via modulo Count. The palette scroll
            // resets because its contents change.
            var nextLayerInt = 1 + (int)currentLayer;
            nextLayerInt %= (int)Layer.Count;
            this.currentLayer = (Layer)nextLayerInt;
            scrollPosition = Vector2.zero;
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Count is a sentinel used only to wrap the layer cycle.
    /// </summary>
    public enum Layer
    {
        Foreground,
        Background,
        Items,
        Count
    }

    /// <summary>
    /// Column = scroll (divided by BackgroundFactor on the background layer) + the mouse's screen
    /// fraction / TileWidth. Row = the distance down from the top of the level rectangle as a
    /// fraction of its height, / TileHeight. Background cells use niveau PlaneCount at row 1, item
    /// cells Niveau.Item at row 1, and foreground cells use the row as niveau.
    /// </summary>
    public GridElement GetTile(float x, float y)
    {
        var tileX = levelRenderer.scrollX + levelRenderer.scrollXOffset;
        if(currentLayer == Layer.Background)
        {
            tileX = tileX / LevelRenderer.BackgroundFactor;
        }

        tileX += (x / Screen.width) / LevelRenderer.TileWidth;

        var tileY = (((levelRenderer.levelScreenRect.height - y) + levelRenderer.levelScreenRect.yMin) / levelRenderer.levelScreenRect.height)  / LevelRenderer.TileHeight;

        if (tileX < (levelRenderer.scrollX + levelRenderer.scrollXOffset) / (currentLayer == Layer.Background ? LevelRenderer.BackgroundFactor : 1))
        {
            return null;
        }
        // tileY is still fractional here, so only values from 0 up to exactly 7 pass.
        if (tileY < 0 || tileY > 7)
        {
            return null;
        }
        // Example: a fractional row of 5.5 gives an item height of 1.5.
        currentMouseY = tileY - 4;
        switch (currentLayer)
        {
            case Layer.Background :
                return new GridElement((int)tileX, 1, Niveau.PlaneCount);
            case Layer.Foreground :
                return new GridElement((int)tileX, (int)tileY);
            case Layer.Items :
                return new GridElement((int)tileX, 1, Niveau.Item);
            default:
                throw new Exception("Unexpected case");
        }
    }

    /// <summary>
    /// Describes one grid cell: the column, the row, the niveau and, when built from a level
    /// reference, the element placed there.
    /// </summary>
    public class GridElement
    {
        public int TileX;
        public int TileY;
        public Niveau Niveau;
        public LevelElement Element;

        /// <summary>
        /// For foreground cells the niveau is the row index itself.
        /// </summary>
        public GridElement(int tileX, int tileY)
        {
            this.TileX = tileX;
            this.TileY = tileY;
            this.Niveau = (Niveau)tileY;
        }

        public GridElement(int tileX, int tileY, Niveau n)
        {
            this.TileX = tileX;
            this.TileY = tileY;
            this.Niveau = n;
        }

        /// <summary>
        /// Built from a stored reference, so the row is the niveau's numeric value.
        /// </summary>
        public GridElement(int tileX, Niveau n, LevelElement le)
        {
            this.TileX = tileX;
            this.TileY = (int)n;
            this.Niveau = n;
            this.Element = le;
        }
    }
}
