/*
 * Reads element definitions from a CSV text resource into a static registry keyed by name. Each
 * row is parsed into category, texture, span, flags, collision polygon and animation frames.
 * LoadAll must run before GetAll or Get can find anything, and a repeated name makes
 * Dictionary.Add throw. texCoords picks the atlas rectangle of the current animation frame from
 * the game time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class LevelElement
{
    /// <summary>
    /// LoadAll adds without clearing, so loading the same asset twice throws on its first name.
    /// </summary>
    public static Dictionary<string, LevelElement> elements = new Dictionary<string, LevelElement>();

    public string category { get; private set; }
    public string name { get; private set; }
    public int spanX { get; private set; }
    public int spanY { get; private set; }
    public int textureId { get; private set; }
    public bool isCarrying { get; private set; }
    public bool isKilling { get; private set; }
    public bool isCrystal { get; private set; }
    public Vector3[] collisionCorners { get; private set; }

    public int[] animationFrames { get; private set; }

    private Rect[] animTexCoords;

    private bool isSingleFrame;

    /// <summary>
    /// Repeat(time * 3, 3) / 3 wraps once per second, spreading the frames evenly over each second.
    /// Example: 4 frames at time 1.6 give Repeat(4.8, 3) = 1.8, then 0.6 * 4 = 2.4, so frame 2.
    /// </summary>
    public Rect texCoords {
        get
        {
            if (isSingleFrame)
            {
                return this.animTexCoords[0];
            }

            var currentFrame = (int)(Mathf.Repeat(Time.time * 3, 3) / 3 * animTexCoords.Length);
            return this.animTexCoords[currentFrame];
        }
    }

    public static Dictionary<string, LevelElement> GetAll()
    {
        return elements;
    }

    public static void LoadAll(string assetName)
    {
		TextAsset csvFile = Resources.Load(assetName, typeof(TextAsset)) as TextAsset;
		string [] lines = csvFile.text.Split('\n');
		foreach(var line in lines)
		{
			var csvLine = line.Trim();
			if(String.IsNullOrEmpty(csvLine))
			{
				continue;
			}
			//Comment
			if(csvLine.StartsWith("#"))
			{
				continue;
			}

			// Columns: 0 category, 1 name, 2 textureId, 3 colon-separated frames, 4 spanX, 5
			// spanY, 6 flag letters S, K and C, 7 collision points. Rows with fewer than 8 columns
			// throw.
			var rowData = csvLine.Split(',');

			LevelElement element = new LevelElement()
			{
				category = rowData[0].Trim(),
				name = rowData[1].Trim(),
				textureId = System.Convert.ToInt32(rowData[2].Trim()),
                spanX = System.Convert.ToInt32(rowData[4].Trim()),
                spanY = System.Convert.ToInt32(rowData[5].Trim()),
                isCarrying = rowData[6].Contains("S"),
                isKilling = rowData[6].Contains("K"),
                isCrystal = rowData[6].Contains("C"),
                collisionCorners = null,
                animationFrames = null
			};

            if (rowData[7].Trim() != string.Empty)
            {
                // Points are separated by '-', each written "(x:y)" in hundredths; a single point
                // leaves collisionCorners null. Example: "(0:0)-(100:50)" gives (0,0) and (1,0.5).
                string[] collision = rowData[7].Trim().Split('-');
                if (collision.Length > 1)
                {
                    element.collisionCorners = new Vector3[collision.Length];
                    for (int c = 0; c < collision.Length; ++c)
                    {
                        string[] points = collision[c].Split(':');
                        
                        var pointX = System.Convert.ToSingle(points[0].Trim(" \t\r\n(".ToCharArray())) / 100f;
                        var pointY = System.Convert.ToSingle(points[1].Trim(" \t\r\n)".ToCharArray())) / 100f;
                        element.collisionCorners[c] = new Vector3(pointX, pointY, 0f);
                    }
                }
            }

            //Animation
            string[] animation = rowData[3].Trim().Split(':');
            element.animationFrames = new int[animation.Length];
            element.animTexCoords = new Rect[animation.Length];
            for (int a = 0; a < animation.Length; ++a)
            {
                int animationFrame = System.Convert.ToInt32(animation[a].Trim(" \t\r\n".ToCharArray()));
                element.animationFrames[a] = animationFrame;


                // The atlas is 8 by 8 tiles, with frame n at column n % 8 and row n / 8 from the
                // top, inset by 1/512. Example: frame 10, span 1 gives x 0.25..0.375 and y 0.875
                // down to 0.75, so the height is negative.
                float startX = (animationFrame % 8) * (1f / 8f) + (1f / 512f);
                float endX = (animationFrame % 8 + element.spanX) * (1f / 8f) - (1f / 512f);
                float startY = 1 - (animationFrame / 8) * (1f / 8f) - (1f / 512f);
                float endY = 1 - (animationFrame / 8 + element.spanY) * (1f / 8f) + (1f / 512f);
                element.animTexCoords[a] = new Rect(startX, startY, endX - startX, endY - startY);
            }

            element.isSingleFrame = element.animTexCoords.Length == 1;

			elements.Add(element.name, element);			
		}
    }

    /// <summary>
    /// Returns null for an unknown name instead of throwing.
    /// </summary>
    public static LevelElement Get(string name)
    {
		if (elements.ContainsKey(name))
        {
            return elements[name];
        }
        return null;
    }

    public override string ToString()
    {
        return this.name + " [" + this.spanX + "x" + this.spanY + "]";
    }
}
