/*
 * Holds a level as a grid of element references, one row per Niveau value and one column per level
 * position, and converts it to and from images whose pixels each carry one byte in the red
 * channel. Every cell an element covers holds its own reference pointing back to the element's
 * anchor cell (StartX, StartY). The edit methods write whole footprints, and
 * rebuildElementReferences regenerates all footprints from the anchors after resizing or shifting
 * columns. readLevelFromPixelData and saveLevelToPixelData share one byte layout, so they must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LevelLogic : MonoBehaviour
{
	/// <summary>
	/// Side length of the square temp-file textures, and also the base of the two-byte number
	/// encoding in writePixel and readPixelUShort, where 256 makes each part exactly one byte.
	/// </summary>
	public const int TempTextureSize = 256;
	
    private static int levelCount = 0;
    /// <summary>
    /// Counts consecutive textures Levels/Level1, Level2, … on first access and caches the result;
    /// if Level1 is missing the count stays 0 and the scan repeats on every access.
    /// </summary>
    public static int LevelCount
    {
		get
		{
			if (levelCount == 0)
			{
				while (Resources.Load ("Levels/Level" + (levelCount + 1), typeof (Texture2D)) != null)
		        {
		            levelCount += 1;
		        }
			}
	        return levelCount;
        }
    }
    
	/// <summary>
	/// Indexed [niveau, column], and a null cell is empty. Rows below Niveau.PlaneCount hold
	/// elements that may span several rows, row PlaneCount is drawn as background by LevelRenderer,
	/// and row Item holds items with a height.
	/// </summary>
	private LevelElementReference[,] elements;
    private int length;
    private int goal;
    private int levelID;
    
    public int Length
    {
        get
        {
            return length;
        }
    }
    
    public int Goal
    {
        get
        {
            return goal;
        }
    }
    
    public int LevelId
    {
    	get
    	{
    		return levelID;
    	}
    }
    
    public int TotalCrystals { get; set; }

    // Use this for initialization
    void Awake ()
    {
		LevelElement.LoadAll("LevelElements");
		// A length of 0 gives the grid an empty array, so later calls never meet a null grid; the
		// copy loop in SetLevelLength does nothing because the old length is also 0.
		SetLevelLength(0);
    }
    
	public void SetLevelLength(int newLength)
	{
		// Columns up to the smaller of the old and new length are copied: shrinking drops the rest
		// and growing leaves new columns null. The rebuild afterwards re-expands footprints, so
		// shrinking clips elements at the new end and growing lets a clipped element extend again.
		LevelElementReference[,] newElements = new LevelElementReference[(int)Niveau.Count, newLength];
	
		for (int i = 0; i < (int)Niveau.Count; i++)
		{
			for (int j = 0; j < Math.Min(length, newLength); j++)
			{
				newElements[i, j] = elements[i, j];
			}
		}
		
		elements = newElements;
        length = newLength;
        
        rebuildElementReferences();
    }
    
    public Texture2D GetArtifact()
    {
        // levelID is the number passed to the last LoadLevel call.
        return Resources.Load ("Artifacts/" + levelID) as Texture2D;
    }
    
    public void SetGoal (int newGoal)
    {
        goal = newGoal;
    }
    
    public LevelElementReference GetElementReference(Niveau niveau, int x)
    {
    	// Returns null for columns outside 0..length-1; the row index is not checked.
    	if (x < 0 || x >= length)
        {
            return null;
        }
    
        return elements[(int)niveau, x];
    }
    
    public void SetElement(Niveau niveau, int x, LevelElement le)
    {
        if (le == null)
        {
            RemoveElement(niveau, x);
        }
        else
        {
			// x equal to length passes this check but writes nothing, because every cell is
			// clipped by dx + x < length.
			if (x < 0 || x > length)
			{
				return;
			}
			
			// Foreground rows fill spanX × spanY cells to the right of and below the anchor, and
			// each cell gets its own reference. For example, spanX 2 and spanY 2 at row 1, x 5
			// fill rows 1–2 and columns 5–6, all with StartX 5 and StartY 1. Cells past the last
			// column or row are dropped.
			if ((int)niveau < (int)Niveau.PlaneCount)
			{
				for (int dy = 0; dy < le.spanY; dy++)
				{
					for (int dx = 0; dx < le.spanX; dx++)
					{
						if (dx + x < length && dy + (int)niveau < (int)Niveau.Count)
						{
							elements[(int)niveau + dy, x + dx] = new LevelElementReference()
							                                    {
							                                    	Element = le,
							                                    	StartX = x,
							                                    	StartY = (int)niveau
							                                    };
						}
					}
				}
			}
			else if (niveau == Niveau.Item || niveau == Niveau.PlaneCount)
			{
				for (int dx = 0; dx < le.spanX; dx++)
				{
					if (dx + x < length)
					{
						elements[(int)niveau, x + dx] = new LevelElementReference()
						{
							Element = le,
							StartX = x,
							StartY = (int)niveau
						};
					}
				}
			}
        }
    }
    
    public void RemoveElement(Niveau niveau, int x)
    {
    	if (x < 0 || x >= length)
        {
            return;
        }
        
        LevelElementReference lref = elements[(int)niveau, x];
        
        // Only the anchor cell removes an element; passing any other covered cell does nothing.
        // The cleared area is the element's full span, clipped the same way SetElement clips it.
        if (lref != null && lref.StartX == x && lref.StartY == (int)niveau)
        {
        	LevelElement le = lref.Element;
        
			if ((int)niveau < (int)Niveau.PlaneCount)
			{
				for (int dy = 0; dy < le.spanY; dy++)
				{
					for (int dx = 0; dx < le.spanX; dx++)
					{
						if (dx + x < length && dy + (int)niveau < (int)Niveau.Count)
						{
							elements[(int)niveau + dy, x + dx] = null;
						}
					}
				}
			}
			else if (niveau == Niveau.Item || niveau == Niveau.PlaneCount)
			{
				for (int dx = 0; dx < le.spanX; dx++)
				{
					if (dx + x < length)
					{
						elements[(int)niveau, x + dx] = null;
					}
				}
			}
        }
    }
    
    public void SetItem(int x, LevelElement le, float itemY)
    {
        if (le == null)
        {
        	RemoveItem(x);
        }
        else
        {
        	if (x < 0 || x > length)
			{
				return;
			}
			
			// This is the same as the single-row branch of SetElement, but it also stores the
			// height that saveLevelToPixelData encodes and LevelRenderer draws.
			for (int dx = 0; dx < le.spanX; dx++)
			{
				if (dx + x < length)
				{
					elements[(int)Niveau.Item, x + dx] = new LevelElementReference()
					                                    {
					                                    	Element = le,
					                                    	StartX = x,
					                                    	StartY = (int)Niveau.Item,
					                                    	ItemY = itemY
					                                    };
				}
			}
        }
    }
    
    public void RemoveItem(int x)
    {
    	if (x < 0 || x >= length)
        {
            return;
        }
        
        LevelElementReference lref = elements[(int)Niveau.Item, x];
        
        // Only StartX is compared, because every reference in this row has StartY equal to the
        // Item row.
        if (lref != null && lref.StartX == x)
        {
        	LevelElement le = lref.Element;
        
			for (int dx = 0; dx < le.spanX; dx++)
			{
				if (dx + x < length)
				{
					elements[(int)Niveau.Item, x + dx] = null;
				}
			}
        }
    }
    
    void rebuildElementReferences()
    {
		// First pass: clear every cell that is not its own anchor, so only anchors remain.
		for (int dy = 0; dy < (int)Niveau.Count; dy++)
		{
			for (int dx = 0; dx < length; dx++)
			{
				LevelElementReference lref = elements[dy, dx];
			
				if (lref == null || lref.StartX != dx || lref.StartY != dy)
				{
					elements[dy, dx] = null;
				}
			}
		}

		// Second pass: re-expand each anchor over its span, clipped to the grid, using spanY only
		// on foreground rows and copying ItemY. Footprint cells written to the right or below are
		// visited later, but they are skipped because their StartX or StartY points back to the
		// anchor.
		for (int dy = 0; dy < (int)Niveau.Count; dy++)
		{
			for (int dx = 0; dx < length; dx++)
			{
				LevelElementReference lref = elements[dy, dx];
			
				if (lref == null || lref.StartX != dx || lref.StartY != dy)
				{
					continue;
				}
			
				for (int lrdy = 0; lrdy < (dy < (int)Niveau.PlaneCount ? lref.Element.spanY : 1); lrdy++)
				{
					for (int lrdx = 0; lrdx < lref.Element.spanX; lrdx++)
					{
						if (lrdx + dx < length && lrdy + dy < (int)Niveau.Count)
						{
							elements[dy + lrdy, dx + lrdx] = new LevelElementReference()
							                                 {
							                                 	Element = lref.Element,
							                                 	StartX = dx,
							                                 	StartY = dy,
							                                 	ItemY = lref.ItemY
							                                 };
						}
					}
				}
			}
		}
    }
    
    public void InsertColumns(int columnStart, int columnSpan)
    {
    	if (columnSpan <= 0)
    	{
    		return;
    	}
    	
    	// The level grows first, then the loop walks from the new last column back to columnStart
    	// + columnSpan, moving each anchor columnSpan places right. Going backwards keeps a source
    	// column from being overwritten before it moves. Example: length 10 and InsertColumns(3,
    	// 2) give length 12, with columns 9…3 moved to 11…5. Columns 3–4 stay empty unless an
    	// element anchored before column 3 spans into them after the rebuild.
    	SetLevelLength(length + columnSpan);
    
        for (int i = length-1; i >= columnStart + columnSpan; i--)
        {
            for (int j = 0; j < (int)Niveau.Count; j++)
            {
            	// The background row is not shifted; it keeps its columns while all other rows
            	// move.
            	if (j == (int)Niveau.PlaneCount)
            	{
            		continue;
            	}
            
                // The same reference object moves and gets its new StartX. Non-anchor cells are
                // cleared here, and the final rebuild regenerates them around the moved anchors.
                if (elements[j, i - columnSpan] != null && elements[j, i - columnSpan].StartX == i - columnSpan)
                {
                	elements[j, i] = elements[j, i - columnSpan];
                	elements[j, i].StartX = i;
                	elements[j, i - columnSpan] = null;
                }
                else
                {
                    elements[j, i] = null;
                }
            }
        }
        
        rebuildElementReferences();
    }
    
    public void DeleteColumns(int columnStart, int columnSpan)
    {
    	if (columnSpan <= 0)
    	{
    		return;
    	}
    	
    	// Every element touching the deleted range is removed by clearing its anchor, even when
    	// that anchor lies left of columnStart, so no element is left with a gap. columnStart +
    	// columnSpan must not exceed length, since cells are indexed directly.
    	for (int i = columnStart; i < columnStart + columnSpan; i++)
    	{
    		for (int j = 0; j < (int)Niveau.Count; j++)
    		{
    			if (j == (int)Niveau.PlaneCount)
    			{
    				continue;
    			}
    		
    			LevelElementReference lref = elements[j, i];
    	
				if (lref != null)
				{
					// Clearing the anchor is enough, because the rebuild drops footprint cells
					// whose anchor is gone.
					elements[lref.StartY, lref.StartX] = null;
				}
			}
	    }

        // Columns after the range move columnSpan places left and their StartX drops by the same
        // amount. Example: length 10 and DeleteColumns(4, 2) copy columns 6–9 to 4–7, and the
        // level becomes 8 long.
        for (int i = columnStart; i < length - columnSpan; i++)
        {
            for (int j = 0; j < (int)Niveau.Count; j++)
            {
            	if (j == (int)Niveau.PlaneCount)
            	{
            		continue;
            	}
            
                // The source cell still holds the same reference, but that source is either
                // overwritten by a later step or cut off by the shrink below.
                elements[j, i] = elements[j, i + columnSpan];
                
                if (elements[j, i] != null)
                {
                	elements[j, i].StartX -= columnSpan;
                }
            }
        }
        
        SetLevelLength(length - columnSpan);
        
        rebuildElementReferences();
    }
    
    private void ClearLevel() {
        // Everything readLevelFromPixelData fills in is reset, so the goal and crystal count do
        // not carry over from the previous level.
        SetLevelLength(0);
        goal = 0;
        TotalCrystals = 0;
    }

    public void LoadLevel(int l)
    {
        ClearLevel();
        
        levelID = l;
        
        // Level numbers start at 1, matching the LevelCount scan.
        Texture2D tex = Resources.Load("Levels/Level" + l, typeof(Texture2D)) as Texture2D;
        
        readLevelFromPixelData(tex.GetPixels32 ());
    }

    private void readLevelFromPixelData(Color32[] pixels)
    {
        // Layout, one byte per pixel: a ushort name-table byte count, the comma-separated UTF-8
        // names, a ushort level length, a byte row count and a ushort goal. Then, column by column
        // and row by row, a ushort element id follows, plus a ushort height after each nonzero id
        // in the Item row.
        int px = 0;
        
        String les;
        Dictionary<int, LevelElement> levelElements = new Dictionary<int, LevelElement>();
        
        int str_content_len = readPixelUShort (pixels, ref px);
        
        byte[] str_content = new byte[str_content_len];
        for (int i = 0; i < str_content_len; i++)
        {
            str_content[i] = readPixelByte (pixels, ref px);
        }
		
		les = Encoding.UTF8.GetString(str_content);
        String[] let_names = les.Split(new Char[] { ',' });
        for (int i = 0; i < let_names.Length; i++)
        {
            // Ids are 1-based positions in the name list, so 0 can mean an empty cell; names for
            // which LevelElement.Get gives null are caught by the check below.
            levelElements[i + 1] = LevelElement.Get (let_names[i]);
        }

		SetLevelLength (readPixelUShort (pixels, ref px));
		int niveaucount = readPixelByte (pixels, ref px);
        
        // A differing row count only warns; the file's own count drives the loop, so reading stays
        // in step with how the data was written.
        if (niveaucount != (int)Niveau.Count)
        {
            Debug.LogWarning ("Anzahl an Niveaus hat sich verändert! Eventuell ist das Level kaputt.");
        }
		
		goal = readPixelUShort (pixels, ref px);
				       
        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < niveaucount; j++)
            {
            	ushort ref_id = readPixelUShort (pixels, ref px);
            
                // 0 marks an empty cell or a cell covered by an element anchored elsewhere;
                // SetElement and SetItem refill those cells from the anchor.
                if (ref_id == 0)
                {
                    continue;
                }

                if (!levelElements.ContainsKey (ref_id) || levelElements[ref_id] == null)
                {
                    Debug.LogWarning ("Unbekannte Id im Level!");
                    // The cell is skipped; an item's height is read past so the data stays aligned.
                    if (j == (int) Niveau.Item)
                    {
                        readPixelUShort (pixels, ref px);
                    }
                    continue;
                }
                LevelElement le = levelElements[ref_id];

                if (j == (int) Niveau.Item)
                {
                    // Heights are stored in thousandths offset by 32768: 34268 gives (34268 −
                    // 32768) / 1000 = 1.5.
                    float itemY = (readPixelUShort(pixels, ref px) - 32768) / 1000.0f;
							
                    SetItem (i, le, itemY);
                    
                    if (le.isCrystal)
                    {
                    	// Counted once per stored item, since only anchor cells carry ids.
                    	TotalCrystals++;
                    }
                }
                else
                {
                    SetElement((Niveau) j, i, le);
                }
            }
        }
    }
    
    public void SaveLevel(int l)
    {
        Debug.Log ("Save level " + l);
    
		//Mono/Unity handle the PNGs the same way libpng does, so we can write the PNG just like any other file.
		
		Texture2D tex = Resources.Load("Levels/Level" + l, typeof(Texture2D)) as Texture2D;
        
        Color32[] pixels = new Color32[tex.width * tex.height];
        
        saveLevelToPixelData (pixels);
        
        tex.SetPixels32 (pixels);
		tex.Apply();
		
		SaveTextureToFile( tex, "/MyAssets/Resources/Levels/Level" + l + ".png" );
    }
    
    public static void SaveTextureToFile(Texture2D texture, string filename)
    {
		// FileMode.Create replaces an existing file; filename is appended to Application.dataPath.
		System.IO.FileStream _FileStream = System.IO.File.Open(Application.dataPath + filename, System.IO.FileMode.Create);
    
        var png = texture.EncodeToPNG();
        _FileStream.Write(png, 0, png.Length);
        _FileStream.Close();
    }
    
    private void saveLevelToPixelData(Color32[] pixels)
    {
        int px = 0;
        
        // Ids follow the enumeration order of LevelElement.GetAll(), so they are only meaningful
        // together with the name table written at the front of the same image.
        String all_elements = String.Empty;
        int let_ids = 1;
        Dictionary<LevelElement, int> let_ids_of_element = new Dictionary<LevelElement, int>();

        //Get all elements as string to be saved
        foreach (LevelElement le in LevelElement.GetAll().Values)
        {
            if (all_elements.Length > 0)
            {
                all_elements += ",";
            }
            all_elements += le.name;
            let_ids_of_element[le] = let_ids++;
        }
        
		byte[] str_content = System.Text.Encoding.UTF8.GetBytes(all_elements);
		
        //Save Elements
        writePixel (pixels, ref px, (ushort) str_content.Length);
        
        for (int i = 0; i < str_content.Length; i++)
        {
            writePixel (pixels, ref px, str_content[i]);
        }
		
        //Save level length
        writePixel (pixels, ref px, (ushort) length);
        
        //Write niveau count
        writePixel (pixels, ref px, (byte) Niveau.Count);
        
        //Write goal
        writePixel (pixels, ref px, (ushort) goal);
        
        //Save niveau
        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < (int)Niveau.Count; j++)
            {
            	LevelElementReference lref = GetElementReference((Niveau) j, i);
                
                // Only anchor cells store an id; covered cells write 0 and are regenerated on load
                // from the anchor's span.
                if (lref == null || lref.StartX != i || lref.StartY != j)
                {
                    writePixel (pixels, ref px, (ushort) 0);
                    continue;
                }
                else
                {
                    writePixel(pixels, ref px, (ushort) let_ids_of_element[lref.Element]);
                
                    if (j == (int)Niveau.Item)
                    {
                    	// This reverses the reader's height decoding, and the cast truncates:
                    	// ItemY 1.5 becomes 34268. Only heights from −32.768 to 32.767 fit the
                    	// ushort range.
                    	writePixel(pixels, ref px, (ushort) (32768 + lref.ItemY * 1000));
                    }
                }
            }
        }
    }
    
	public void LoadLevelFromTempFile(String filename)
	{
        Debug.Log ("Load level from temp: " + filename);
        
		ClearLevel ();
        
		// LoadImage replaces the size with that of the PNG. RGB24 drops alpha, which the encoding
		// never uses because every byte sits in red.
		Texture2D tex = new Texture2D(TempTextureSize, TempTextureSize, TextureFormat.RGB24, false);
		tex.LoadImage(System.IO.File.ReadAllBytes(filename));
        
        readLevelFromPixelData(tex.GetPixels32 ());
        
        // The temp file is deleted once read, so each file written by SaveLevelToTempFile loads
        // once; levelID is left unchanged.
        System.IO.File.Delete(filename);
	}
	
	/** @returns the filename of created temp file.
	 */
	public String SaveLevelToTempFile()
	{
	    // GetTempFileName creates an empty file and returns its path; the PNG overwrites it below.
	    String fname = System.IO.Path.GetTempFileName ();
		
        Debug.Log ("Save level to temp: " + fname);
        
        // The 256 × 256 = 65536 pixels must hold all encoded bytes; each cell takes two pixels and
        // each item anchor four.
        Color32[] pixels = new Color32[TempTextureSize * TempTextureSize];
        
        saveLevelToPixelData (pixels);
        
		Texture2D tex = new Texture2D(TempTextureSize, TempTextureSize, TextureFormat.RGB24, false);
        tex.SetPixels32 (pixels);
        
		System.IO.FileStream _FileStream = System.IO.File.Open(fname, System.IO.FileMode.Create);
        var png = tex.EncodeToPNG();
        _FileStream.Write(png, 0, png.Length);
        _FileStream.Close();
        
        return fname;
	}
    
    //These 2 writePixel methods (and the read twin methods) can be used to pass data to the level loader. They should be used to pass the level data via a standard PNG during testplay.
    private void writePixel(Color32[] pixels, ref int position, byte data)
    {
        // PNG keeps the red byte losslessly, so the value survives a save and load.
        pixels[position++] = new Color32(data, 0, 0, 0);
    }
    private void writePixel(Color32[] pixels, ref int position, ushort data)
    {
        // Splits a ushort into high and low bytes in base 256: 300 becomes 1 and 44, and
        // readPixelUShort gives 1 × 256 + 44 = 300.
        byte d = (byte) ((data / TempTextureSize) % TempTextureSize);
        pixels[position++] = new Color32(d, 0, 0, 0);
        d = (byte)(data % TempTextureSize);
        pixels[position++] = new Color32(d, 0, 0, 0);
    }
    private ushort readPixelUShort(Color32[] pixels, ref int position)
    {
        byte upperPart = pixels[position++].r;
        byte lowerPart = pixels[position++].r;
        return (ushort) (upperPart * TempTextureSize + lowerPart);
    }
    private byte readPixelByte(Color32[] pixels, ref int position)
    {
        return pixels[position++].r;
    }
}
