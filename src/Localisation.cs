/*
 * Loads one language's strings from an XLIFF-style text asset into a key-to-text dictionary and
 * serves them by key, with placeholder replacement. LoadLanguage maps a display name to a
 * two-letter code, loads the matching asset, records CurrentLanguage and raises
 * OnLocalizationChanged. GetLocaText then reads the dictionary that the load left behind.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public static class Localisation
{
    public static readonly Dictionary<string, string> LangIdentifierMap;

    static Localisation()
    {
        LangIdentifierMap = new Dictionary<string, string>();
        LangIdentifierMap.Add("German", "de");
        LangIdentifierMap.Add("English", "en");
        LangIdentifierMap.Add("French", "fr");
        LangIdentifierMap.Add("Spanish", "es");
        LangIdentifierMap.Add("Italian", "it");
        LangIdentifierMap.Add("Dutch", "nl");
        LangIdentifierMap.Add("Portuguese", "pt");
        LangIdentifierMap.Add("Czech", "cz");
        LangIdentifierMap.Add("Polish", "pl");
        LangIdentifierMap.Add("Greek", "gr");
        LangIdentifierMap.Add("Hungarian", "hu");
        LangIdentifierMap.Add("Romanian", "ro");
        LangIdentifierMap.Add("Russian", "ru");
        LangIdentifierMap.Add("Turkish", "tr");

        // RequiresFallbackFont reports whether the current language is in this list.
        FallbackFonts = new List<string>();
        FallbackFonts.Add("Greek");
        FallbackFonts.Add("Russian");
        FallbackFonts.Add("Czech");
        FallbackFonts.Add("Hungarian");
        FallbackFonts.Add("Romanian");
        FallbackFonts.Add("Polish");
        FallbackFonts.Add("Turkish");
    }

    public static bool LoadLanguage(string language)
    {
        // Returns false for an unknown name or a missing asset. A parse failure still returns true
        // with an empty table, so every lookup then yields its key.
        if (!LangIdentifierMap.ContainsKey(language) ||
            !tryLoadLocaFromAsset("Languages/tomb_runner_" + LangIdentifierMap[language]))
        {
            return false;
        }

        CurrentLanguage = language;

        // Subscribers receive null for both sender and arguments.
        if (OnLocalizationChanged != null)
            OnLocalizationChanged(null, null);

        return true;
    }

    public static event EventHandler OnLocalizationChanged;

    private static Dictionary<string, string> LocaContent;
    public static string CurrentLanguage { get; private set; }

    private static List<string> FallbackFonts;

    public static bool RequiresFallbackFont
    {
        // False until a language has loaded, since CurrentLanguage is null until then.
        get { return FallbackFonts.Contains(CurrentLanguage); }
    }

    private static bool tryLoadLocaFromAsset(string assetPath)
    {
        try
        {
            TextAsset tc = Resources.Load(assetPath, typeof (TextAsset)) as TextAsset;
            if (tc == null)
            {
                return false;
            }

            LocaContent = new Dictionary<string, string>();
            string raw = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + tc.text.Substring(tc.text.IndexOf("<file"));
            raw = raw.Substring(0, raw.IndexOf("</xliff"));
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(raw);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("/file/body/trans-unit"))
            {
                // Each trans-unit id maps to the first child of its source element. A duplicate id
                // or a missing node throws, and the catch leaves an empty table.
                LocaContent.Add(node.Attributes["id"].Value, node.SelectSingleNode("source").FirstChild.Value);
            }
        }
        catch
        {
            LocaContent = new Dictionary<string, string>();
        }

        return true;
    }

    public static string GetLocaText(string key, params Placeholder[] placeholders)
    {
        // Unknown keys come back unchanged. LocaContent exists only after a load found its asset,
        // so a language must be loaded first.
        if (!LocaContent.ContainsKey(key))
        {
            return key;
        }

        if (placeholders == null)
        {
            return LocaContent[key];
        }

        string content = LocaContent[key];
        // Each Name is replaced everywhere, in order: "Score #S" with Name #S and Value 12 gives
        // "Score 12".
        foreach (Placeholder ph in placeholders)
        {
            content = content.Replace(ph.Name, ph.Value);
        }

        return content;
    }
}
