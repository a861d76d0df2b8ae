/*
 * Supplies job file extensions, configuration bit flags and platen size math, plus XML load and
 * save helpers for settings objects. Platen size comes from a lookup on the option's size code,
 * then GetPlatenScale multiplies it by the fixed 600 DPI to get pixel dimensions. The XML helpers
 * use XmlSerializer with UTF-8 without a byte order mark and never throw: failures show up as a
 * false result or the supplied fallback value. The ref form of LoadXML also passes the result
 * through ApplyDefaultsForMissingXmlElements before storing it.
 */
using System;
using System.Drawing;
using System.Reflection;

/// <summary>
/// GTX6SPCMD 追加機能を扱うクラス
/// </summary>
class CmdApi
{
    /// <summary>
    /// Extensions include the leading dot, the form Path.GetExtension returns.
    /// </summary>
    public static readonly string[] TargetExt = new string[]{".arx6", ".arx6e"};

    public const string DummyDriver = "Brother GTX-6 Extra Colors ORGR FileOutput";
    public const string KeywordHead = "GTX6";

    /// <summary>
    /// Distinct single bits, so both flags can be OR'd into one int and tested separately with
    /// &amp;.
    /// </summary>
    public const int ConfigMMC = 0x00010000;
    public const int ConfigReversal = 0x00020000;

    /// <summary>
    /// プリンター設定オプションから, 印刷時の解像度を求める
    /// </summary>
    public static int GetPrintScale(GTOPTION Option)
    {
        // Returns 600 for every Option, so each size from GetPlatenSize is treated as inches at
        // 600 DPI.
        return 600/*DPI*/;
    }

    /// <summary>
    /// プリンター設定オプションから, 印刷時の画像サイズを求める
    /// </summary>
    public static Size GetPlatenSize(GTOPTION Option)
    {
        // Codes not listed, including 2 and anything above 7, fall through to the 14 x 16 default.
        switch(Option.byPlatenSize)
        {
        case 0: return new Size(16, 21); /* 14 x 21 inch */
        case 1: return new Size(16, 18); /* 14 x 18 inch */
        case 3: return new Size(10, 12); /* 6 x 8 inch */
        case 4: return new Size(7, 8); /* A4/4 x 5 inch */
        case 5: return new Size(24, 24); /* 24 x 24 inch */
        case 6: return new Size(18, 22); /* A2 */
        case 7: return new Size(24, 34); /* B1 */
        }
        return new Size(14, 16); /* 8 x 10 inch */
    }

    /// <summary>
    /// プリンター設定オプションから, 印刷時の画像サイズを求める
    /// </summary>
    public static Size GetPlatenScale(GTOPTION Option)
    {
        int nScale = GetPrintScale(Option);
        Size szPaper = GetPlatenSize(Option);
        // Example: code 0 gives 16 x 21, so 9600 x 12600 pixels; code 2 gives 14 x 16, so 8400 x
        // 9600.
        return new Size(szPaper.Width * nScale, szPaper.Height * nScale);
    }
}

partial class Utility
{
    #region XMLファイル変換の失敗対策
    /// <summary>
    /// Per type, maps an XML element name to a default value; the GTOPTION entry supplies 1 for
    /// byWInkVer.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<string, object>> XmlElementDefaultTable =
        new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<string, object>>
        {
            {
                typeof(GTOPTION),
                new System.Collections.Generic.Dictionary<string, object>
                {
                    { "byWInkVer", (byte)1 }
                }
            }
        };

    private static System.Collections.Generic.HashSet<string> LoadXmlElementNameSet(string file)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        // A null resolver keeps the loader from fetching external DTDs or entities that the file
        // refers to.
        doc.XmlResolver = null;
        doc.Load(file);

        System.Xml.XmlElement root = doc.DocumentElement;
        if (root == null)
        {
            return null;
        }

        System.Collections.Generic.HashSet<string> nameSet = new System.Collections.Generic.HashSet<string>();
        // Only direct element children of the root count, and repeated names collapse into one set
        // entry; exceptions from Load reach the caller.
        foreach (System.Xml.XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == System.Xml.XmlNodeType.Element)
            {
                nameSet.Add(node.Name);
            }
        }
        return nameSet;
    }

    private static string ResolveXmlElementName(System.Reflection.FieldInfo field)
    {
        System.Xml.Serialization.XmlElementAttribute attr = field.GetCustomAttribute<System.Xml.Serialization.XmlElementAttribute>();
        // An attribute with an empty ElementName falls back to the field name; for GTDATA,
        // iSpecial1Balance resolves to iGreenBalance.
        if (attr != null && !string.IsNullOrEmpty(attr.ElementName))
        {
            return attr.ElementName;
        }
        return field.Name;
    }

    #endregion

    /// <summary>
    /// 指定したファイルパスから、XMLをデシリアライズ
    /// </summary>
    public static TYPE LoadXML<TYPE>(string file, TYPE init)
    {
        // Any failure, such as a missing file or malformed XML, returns init unchanged, and no
        // defaults are applied.
        TYPE value = init;
        try
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TYPE));
            using (System.IO.StreamReader sr = new System.IO.StreamReader(file, new System.Text.UTF8Encoding(false)))
            {
                value = (TYPE)serializer.Deserialize(sr);
            }
        }
        catch
        {
        }
        return value;
    }

    public static bool LoadXML<TYPE>(string file, ref TYPE value)
    {
        bool nResult = false;
        try
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(TYPE));
            TYPE loaded;
            using (var sr = new System.IO.StreamReader(file, new System.Text.UTF8Encoding(false)))
            {
                loaded = (TYPE)serializer.Deserialize(sr);
            }
            loaded = ApplyDefaultsForMissingXmlElements(file, loaded);
            // value is assigned only after deserializing and applying defaults both succeed, so on
            // false the caller's value is untouched.
            value = loaded;
            nResult = true;
        }
        catch
        {
            // do nothing
        }
        return nResult;
    }

    /// <summary>
    /// 指定したファイルパスへ、オブジェクトをXMLシリアライズ
    /// </summary>
    public static bool SaveXML<TYPE>(string file, TYPE value)
    {
        bool nResult = false;
        try
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TYPE));
            // Append false overwrites an existing file; UTF8Encoding(false) writes no byte order
            // mark, matching what LoadXML reads.
            using(System.IO.StreamWriter sw = new System.IO.StreamWriter(file, false, new System.Text.UTF8Encoding(false)))
                serializer.Serialize(sw, value);
            nResult = true;
        }
        catch
        {
            // do nothing
        }
        return nResult;
    }

    /// <summary>
    /// 標準出力にオブジェクトをXMLシリアライズ
    /// </summary>
    public static bool StdoutXML<TYPE>(TYPE value)
    {
        bool nResult = false;
        try
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TYPE));
            // Writes to the raw standard output stream rather than Console.Out, and closing the
            // writer also closes that stream.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(System.Console.OpenStandardOutput());
            serializer.Serialize(sw, value);
            sw.Close();
            nResult = true;
        }
        catch
        {
            // do nothing
        }
        return nResult;
    }
}
