using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Glyph metrics of a bitmap font, loaded as an asset beside the font. Units are font units: one
/// line is Height high.
/// </summary>
public class FontData : ScriptableObject
{
	public float Height;
	public List<Glyph> Glyphs = new List<Glyph>();

	private Dictionary<char, Glyph> glyphMap;

	/// <summary>
	/// Built from Glyphs on first use.
	/// </summary>
	[XmlIgnore]
	public Dictionary<char, Glyph> GlyphMap
	{
		get
		{
			if (glyphMap == null)
			{
				glyphMap = new Dictionary<char, Glyph>();
				foreach (Glyph glyph in Glyphs)
					glyphMap[glyph.Character] = glyph;
			}
			return glyphMap;
		}
	}

	/// <summary>
	/// Splits at '\n' and wraps at spaces where a line would pass bounds.width. A character
	/// without a glyph counts 0. measureBounds spans the longest line and all lines' height.
	/// </summary>
	public void Measure(string text, Rect bounds, out string[] lines, out float[] lineLengths, out Rect measureBounds)
	{
		List<string> lineList = new List<string>();
		foreach (string paragraph in text.Split('\n'))
		{
			string line = null;
			foreach (string word in paragraph.Split(' '))
			{
				string longer = line == null ? word : line + " " + word;
				if (line != null && measureWidth(longer) > bounds.width)
				{
					lineList.Add(line);
					line = word;
				}
				else
				{
					line = longer;
				}
			}
			lineList.Add(line);
		}

		lines = lineList.ToArray();
		lineLengths = new float[lines.Length];
		float longest = 0;
		for (int i = 0; i < lines.Length; i++)
		{
			lineLengths[i] = measureWidth(lines[i]);
			longest = Mathf.Max(longest, lineLengths[i]);
		}
		measureBounds = new Rect(0, 0, longest, lines.Length * Height);
	}

	private float measureWidth(string line)
	{
		float width = 0;
		foreach (char c in line)
		{
			Glyph glyph;
			if (GlyphMap.TryGetValue(c, out glyph))
				width += glyph.width;
		}
		return width;
	}

	/// <summary>
	/// One character's atlas rect (uv), its quad relative to the pen (vert) and its advance.
	/// </summary>
	public class Glyph
	{
		[XmlAttribute]
		public char Character;
		public Rect uv;
		public Rect vert;
		public float width;
	}
}
