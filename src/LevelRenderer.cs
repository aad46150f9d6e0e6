/*
 * Draws the level band with Unity's immediate-mode GL calls in orthographic 0–1 coordinates,
 * reading cells from the LevelLogic on the same GameObject. OnEnable loads the tile textures for
 * the current ResolutionManager.TileResolution, and OnDisable unloads them. Update recomputes the
 * screen band and picks the player sprite from playerAnimation. Render draws the background, the
 * foreground planes, the player, the items and the boulder in that order, repeating each element
 * layer once per listed texture id. Horizontal positions come from scrollX plus scrollXOffset in
 * tile units.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelRenderer : MonoBehaviour
{
	/// <summary>
	/// The band shows 15 columns and 7 rows; calculateLevelScreenRect sizes it so tiles come out
	/// square in pixels.
	/// </summary>
	public const float TilesPerScreenWidth = 15.0f;
    public const float TileWidth = 1.0f / TilesPerScreenWidth;
    public const float TileHeight = 1.0f / 7.0f;
    [HideInInspector]
    public const float TextureTileWidth = 1.0f / 8.0f;
    /// <summary>
    /// Background scroll is divided by this, so scrolling ten foreground tiles moves the background
    /// by one of its columns.
    /// </summary>
    public const int BackgroundFactor = 10;
    
    public Material transparentMaterial;
    public Material opaqueMaterial;
    
    /// <summary>
    /// Base depth: the background draws at levelZ − 0.5 and the player at levelZ + 0.1.
    /// </summary>
    public float levelZ;
    
    public float levelY = 0.1f;
    
    [HideInInspector]
    public float yScale;
    
    [HideInInspector]
    public float aspectRatio;
    
    public float scrollX;
    /// <summary>
    /// With the default −2, a point at scrollX is drawn two tiles from the left edge.
    /// </summary>
    public float scrollXOffset = -2.0f;
    
    public int PlayerTextureID;
    public int[] ForegroundTextureIDs;
    public int[] BackgroundTextureIDs;
    public int[] ItemTextureIDs;
    
    [HideInInspector]
    public PlayerAnimation playerAnimation;
    
    /// <summary>
    /// In tile units and added to boulderPosition; y counts rows downward from the top edge.
    /// </summary>
    public Vector3 boulderBasePos = new Vector3(-0.55f, 4.0f, 0);
    public Vector3 boulderSize = new Vector3(4.0f, 4.0f, 1.0f);
    
    [HideInInspector]
    public Vector3 playerPosition = Vector3.zero;
    [HideInInspector]
    public Vector3 boulderPosition = Vector3.zero;
    
    [HideInInspector]
    public Texture2D[] textures;
    
    [HideInInspector]
    public Rect levelScreenRect;
    
    private Texture2D giantBoulderTexture;
    
    private LevelLogic logic;
    private LevelElement playerElement;
    private float animationTime;
    
    /// <summary>
    /// Unit square centred on the origin, which drawBoulder places with its matrix; standardQuadTex
    /// gives each corner the matching corner of the whole texture.
    /// </summary>
    private static readonly Vector3[] standardQuad = new Vector3[] {
        new Vector3(-0.5f, 0.5f, 0.0f),
        new Vector3(0.5f, 0.5f, 0.0f),
        new Vector3(0.5f, -0.5f, 0.0f),
        new Vector3(-0.5f, -0.5f, 0.0f)
    };
    
    private static readonly Vector3[] standardQuadTex = new Vector3[] {
        new Vector3(0, 0, 0),
        new Vector3(1, 0, 0),
        new Vector3(1, 1, 0),
        new Vector3(0, 1, 0)
    };

    // Use this for initialization
    void Start ()
    {
    	// LevelLogic must sit on the same GameObject; the player gets an initial sprite before any
    	// animation state is applied.
    	logic = GetComponent<LevelLogic>();
        
        calculateLevelScreenRect();
    
        playerElement = LevelElement.Get("Player Run 0");
    }
    
    void OnEnable()
    {
    	List<Texture2D> ltextures = new List<Texture2D>();
    
    	int i = 0;
    	while (true)
        {
            // Loads Tiles0, Tiles1, … until one is missing. The array index is the texture id that
            // element textureId values and the *TextureIDs lists refer to.
            Texture2D tex = Resources.Load("Tiles" + ResolutionManager.TileResolution + "/Tiles" + i, typeof(Texture2D)) as Texture2D;
            
            if (tex == null)
            {
            	break;
            }
            
            ltextures.Add(tex);
            
            i++;
        }
        
        textures = ltextures.ToArray ();
        
        giantBoulderTexture = Resources.Load("Tiles" + ResolutionManager.TileResolution + "/Boulder", typeof(Texture2D)) as Texture2D;
    }
    
    void OnDisable()
    {
    	// Frees what OnEnable loaded; enabling again reloads it.
    	foreach (Texture2D tex in textures)
    	{
        	Resources.UnloadAsset (tex);
        }
        
        textures = null;
        
        Resources.UnloadAsset (giantBoulderTexture);
        
        giantBoulderTexture = null;
    }
    
    private void calculateLevelScreenRect()
    {
    	float screenRatio = (float) Screen.width / Screen.height;
        // Example on 1920×1080: the ratio is 1.78 and levelHeight is 1080 × 1.78 / 15 × 7 = 896,
        // so each of the 7 rows is 128 px, the same as 1920 / 15. The baseline is levelY × 128 =
        // 12 for levelY 0.1, so y = 1080 − 896 + 12 = 196.
        int levelHeight = (int) (Screen.height * (TileWidth * screenRatio) * 7);
        int baseline = (int)(Screen.height * levelY * TileWidth*screenRatio);

    	levelScreenRect = new Rect(0.0f, Screen.height - levelHeight + baseline, Screen.width, levelHeight);
    }

    // Update is called once per frame
    void Update ()
    {
        calculateLevelScreenRect();
    	
    	switch (playerAnimation)
        {
        	case PlayerAnimation.Running:
        		// Six frames at 16 per second: at Time.time 1.2, 19 % 6 = 1 selects Player Run 1.
        		int anim = (int) (Time.time * 16) % 6;
        		playerElement = LevelElement.Get("Player Run " + anim);
        		// Resetting animationTime in every living state makes each death animation start
        		// at frame 0.
        		animationTime = 0;
        		break;
        	case PlayerAnimation.Standing:
        		playerElement = LevelElement.Get("Player Run 5");
        		animationTime = 0;
        		break;
        	case PlayerAnimation.Sliding:
        		anim = (int) (Time.time * 6) % 2;
        		playerElement = LevelElement.Get("Player Slide " + anim);
        		animationTime = 0;
        		break;
        	case PlayerAnimation.JumpingOrFalling:
        		anim = (int) (Time.time * 6) % 2;
        		playerElement = LevelElement.Get("Player Jump " + anim);
        		animationTime = 0;
        		break;
        	case PlayerAnimation.DeadFalling:
        		animationTime += Time.deltaTime;
                
        		anim = (int) (animationTime * 8);
                
        		playerElement = LevelElement.Get("Player Jump 1");
                
        		break;
        	case PlayerAnimation.DeadColliding:
        		animationTime += Time.deltaTime;
        		
        		// Frames advance eight per second from the moment the state began.
        		anim = (int) (animationTime * 8);
        		
        		playerElement = LevelElement.Get("Player Die " + anim);
                
                // Once no element exists for the frame number, Player Die 1 is shown instead.
                if (playerElement == null)
                {
                    playerElement = LevelElement.Get("Player Die 1");
                }
                
        		break;
        }
    }
    
    public void Render()
    {
        // The viewport limits drawing to the band, and LoadOrtho maps it to 0–1 in x and y; the
        // full-screen viewport is restored at the end so later drawing is unaffected.
        GL.Viewport(levelScreenRect);
        
        GL.PushMatrix();
        GL.LoadOrtho();
        
        //Background
        foreach (int tex in BackgroundTextureIDs)
        {
            drawBackground(tex);
        }

        //Foreground
        foreach (int tex in ForegroundTextureIDs)
        {
            drawForeground (tex);
        }
        
        //Player
        drawPlayer (PlayerTextureID);
        
        //Items
        foreach (int tex in ItemTextureIDs)
        {
            drawItems (tex);
        }
        
        //Giant boulder
        drawBoulder ();

        GL.PopMatrix();
        
        GL.Viewport(new Rect(0.0f, 0.0f, Screen.width, Screen.height));
    }
    
    private void drawItems(int texIdx)
    {
    	float sx = scrollX + scrollXOffset;
    
    	// The scroll splits into a whole column and a fraction: sx 7.25 gives column 7 and 0.25.
    	// Negative columns return null and are skipped.
    	int logicalXScroll = (int) sx;
        float fractionXScroll = sx - logicalXScroll;
        
		transparentMaterial.mainTexture = textures[texIdx];
		
        int ix = 0;
        // 16 columns are visited so a partly shown column at the right edge is still drawn.
        while (ix < TilesPerScreenWidth + 1)
        {
			LevelElementReference lref = logic.GetElementReference(Niveau.Item, ix + logicalXScroll);
            if (lref == null)
            {
            	ix++;
            	continue;
            }
            
			LevelElement le = lref.Element;
			
			int drawX = ix;
			// An element already under way at the left edge starts further left. With StartX 5,
			// spanX 3 and logicalXScroll 7, (7 − 5) % 3 = 2 gives drawX −2, and ix then jumps to
			// 1.
			if (lref.StartX < logicalXScroll && ix == 0)
			{
				drawX = ix - (logicalXScroll - lref.StartX) % le.spanX;
			}
			
            // Elements with another texture are skipped here but still advance ix, so each
            // texture's pass walks the whole row.
            if (le.textureId == texIdx)
            {
	            float vertlx, vertrx, vertty, vertby;
	            vertlx = ((drawX) - fractionXScroll) * TileWidth;
	            vertrx = ((drawX + le.spanX) - fractionXScroll) * TileWidth;
	            
	            // Item heights count rows downward from row 4: ItemY 0 puts the top edge at 1 −
	            // 4/7.
	            vertty = 1 - (4 + lref.ItemY) * TileHeight;
	            vertby = 1 - (4 + lref.ItemY + le.spanY) * TileHeight;
			
	            drawQuad (vertlx, vertrx, vertty, vertby, le.texCoords, levelZ, transparentMaterial);
            }
            
            // Jumping past the element keeps a multi-column item from being drawn once per covered
            // cell.
            ix = drawX + le.spanX;
        }
    }
    
    private void drawBoulder()
    {
        transparentMaterial.mainTexture = giantBoulderTexture;
    
    	// Viewport position in tile units, relative to scrollX without scrollXOffset; y counts
    	// rows downward from the top.
    	Vector3 position = new Vector3(TileWidth * (boulderBasePos.x + boulderPosition.x - scrollX), 1 - TileHeight * (boulderBasePos.y + boulderPosition.y), boulderBasePos.z + levelZ);
    	
        Vector3 scale = new Vector3(TileWidth * boulderSize.x, TileHeight * boulderSize.y, 1.0f);
        
        // The rotation in radians is 2 × distance / boulderSize.x, as a circle of that diameter
        // rolling along x, converted to degrees. Moving 4 units with size 4 gives −2 rad, about
        // −114.6°.
        float angle = 2.0f * (-(boulderBasePos.x + boulderPosition.x)/boulderSize.x) * (180/Mathf.PI);
		
		GL.PushMatrix ();
		// The quad is rotated first, then scaled to tile size, then moved. Rotating before scaling
		// keeps the turn in the square pixel space of the tiles.
		GL.MultMatrix (Matrix4x4.TRS (position, Quaternion.identity, Vector3.one) * Matrix4x4.Scale (scale) * Matrix4x4.TRS (Vector3.zero, Quaternion.Euler (0, 0, angle), Vector3.one));
		
        for (int i = 0; i < transparentMaterial.passCount; i++)
        {
            transparentMaterial.SetPass(i);
            GL.Begin(GL.QUADS);
            
            for (int j = 0; j < 4; j++)
            {
                GL.TexCoord(standardQuadTex[j]);
                GL.Color (Color.gray);
                GL.Vertex(standardQuad[j]);
            }
            GL.End();
        }
        
        GL.PopMatrix ();
    }
    
    private void drawBackground (int texIdx)
    {
    	float sx = scrollX + scrollXOffset;
    
		// Example: sx 25 gives background column 2 and fraction 0.5.
		int logicalXScroll = (int)(sx / BackgroundFactor);
        float fractionXScroll = sx / BackgroundFactor - logicalXScroll;
        
		opaqueMaterial.mainTexture = textures[texIdx];
        
        int ix = 0;
        while (ix < Mathf.CeilToInt(TilesPerScreenWidth) + 1)
        {
			LevelElementReference lref = logic.GetElementReference(Niveau.PlaneCount, ix + logicalXScroll);
            if (lref == null)
            {
            	ix++;
            	continue;
            }
            
			LevelElement le = lref.Element;
			
			int drawX = ix;
			if (lref.StartX < logicalXScroll && ix == 0)
			{
				drawX = ix - (logicalXScroll - lref.StartX) % le.spanX;
			}
			
            if (le.textureId == texIdx)
            {
	            float vertlx, vertrx, vertty, vertby;
	            vertlx = ((drawX) - fractionXScroll) * TileWidth;
	            vertrx = ((drawX + le.spanX) - fractionXScroll) * TileWidth;
	            
	            // Background elements hang from the top edge and are spanY rows tall.
	            vertty = 1;
	            vertby = 1 - le.spanY * TileHeight;
	
	            drawQuad (vertlx, vertrx, vertty, vertby, le.texCoords, levelZ-0.5f, opaqueMaterial);
            }
            
            ix = drawX + le.spanX;
        }
    }
    
    private void drawForeground (int texIdx)
    {
    	float sx = scrollX + scrollXOffset;
    
		int logicalXScroll = (int) sx;
        float fractionXScroll = sx - logicalXScroll;

        transparentMaterial.mainTexture = textures[texIdx];

        // Each foreground row is walked separately; its top edge is at 1 − j/7, so row 0 is at the
        // top.
        for (int j = 0; j < (int)Niveau.PlaneCount; j++)
        {
            int ix = 0;
            while (ix < TilesPerScreenWidth + 1)
            {
				LevelElementReference lref = logic.GetElementReference((Niveau) j, ix + logicalXScroll);
                if (lref == null)
                {
                	ix++;
            		continue;
                }
                
				LevelElement le = lref.Element;
				
                // Cells covered by an element anchored on a higher row are skipped, since that
                // element was drawn from its own row; ix jumps by its width.
                if (lref.StartY != j)
                {
                    ix += le.spanX;
                    continue;
                }
                
                int drawX = ix;
                if (lref.StartX < logicalXScroll && ix == 0)
                {
                	drawX = ix - (logicalXScroll - lref.StartX) % le.spanX;
                }
                
                if (le.textureId == texIdx)
                {
	                float vertlx, vertrx, vertty, vertby;
	                vertlx = ((drawX) - fractionXScroll) * TileWidth;
	                vertrx = ((drawX + le.spanX) - fractionXScroll) * TileWidth;
	                
	                vertty = 1 - j * TileHeight;
	                vertby = 1 - (j + le.spanY) * TileHeight;
	
					drawQuad (vertlx, vertrx, vertty, vertby, le.texCoords, levelZ, transparentMaterial);
                }
                
                ix = drawX + le.spanX;
            }
        }
    }
    
    private void drawPlayer (int texIdx)
    {
    	// Render passes only PlayerTextureID here, so the player is drawn only if its current
    	// sprite lives in that texture.
    	if (playerElement.textureId != texIdx)
    	{
    		return;
    	}
    	
    	transparentMaterial.mainTexture = textures[texIdx];
        
		Rect texCoords = playerElement.texCoords;
		
        float vertlx, vertrx, vertty, vertby;
        // The player is centred on playerPosition.x with width spanX; its height uses the same
        // row-4 origin as items.
        float w = playerElement.spanX / 2f;
        vertlx = (playerPosition.x - scrollX - scrollXOffset - w) * TileWidth;
        vertrx = (playerPosition.x - scrollX - scrollXOffset + w) * TileWidth;

        vertty = 1 - (4 + playerPosition.y) * TileHeight;
        vertby = 1 - (4 + playerElement.spanY + playerPosition.y) * TileHeight;

        drawQuad(vertlx, vertrx, vertty, vertby, texCoords, levelZ + 0.1f, transparentMaterial);
    }
    
    private void drawQuad (float vertlx, float vertrx, float vertty, float vertby, Rect texCoords, float z, Material material)
    {
        // Each quad is sent once per material pass. Corners go top-left, top-right, bottom-right,
        // bottom-left, each with the matching corner of texCoords and a gray vertex colour.
        for (int i = 0; i < material.passCount; i++)
        {
            material.SetPass(i);
            GL.Begin (GL.QUADS);
        
            GL.TexCoord2 (texCoords.x, texCoords.y);
            GL.Color (Color.gray);
            GL.Vertex3(vertlx, vertty, z);

            GL.TexCoord2 (texCoords.x + texCoords.width, texCoords.y);
            GL.Color (Color.gray);
            GL.Vertex3(vertrx, vertty, z);

            GL.TexCoord2 (texCoords.x + texCoords.width, texCoords.y + texCoords.height);
            GL.Color (Color.gray);
            GL.Vertex3(vertrx, vertby, z);

            GL.TexCoord2 (texCoords.x, texCoords.y + texCoords.height);
            GL.Color (Color.gray);
            GL.Vertex3(vertlx, vertby, z);
            GL.End ();
        }
    }
}
