/*
 * Holds one job file's print settings in a fixed native layout, so the native extract call can
 * fill it by reference and the XML helpers can save or load it. Field order and types set that
 * layout: Pack = 1 removes padding, strings become fixed inline character buffers of the listed
 * lengths, and bool fields marshal by default as 4-byte values. The int constructor sets the few
 * non-zero starting values that default(GTDATA) would leave at zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

/// <summary>
/// ARP形式ファイルの各パラメータの格納先クラス
/// </summary>
[ Serializable()]
[ StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct GTDATA
{
    /// <summary>プリンタに対する印刷要求のタイトル用の文字列</summary>
    [ MarshalAs (UnmanagedType.ByValTStr, SizeConst=GTDATA.JobNameLen)]
    public string szJobName;
    /// <summary>
    /// Sized by DateTimeLen; changing any length constant or field type shifts every later field in
    /// the native layout.
    /// </summary>
    [ MarshalAs (UnmanagedType.ByValTStr, SizeConst=GTDATA.DateTimeLen)]
    public string szDateTime;
    public byte byPrintMethod;
    /// <summary>セットする用紙サイズ</summary>
    [ MarshalAs (UnmanagedType.ByValTStr, SizeConst=GTDATA.PlatenSizeLen)]
    public string szPlatenSize;
    public bool bPlatenHeight;
    public byte byPlatenHeightPos;
    public byte byInk;
    public byte bySubInk;
    public byte byWInkVer;
    public byte byColorMode;
    public bool bEcoMode;
    public byte byResolution;
    public byte byHighlight;
    public byte byMask;
    public byte byInkVolume;
    public byte byDoublePrint;
    public int uiTime;
    public int uiWhiteness;
    public bool bDivide;
    public byte byDivideSpan;
    public bool bPause;
    public byte byPauseSpan;
    public bool bMaterialBlack;
    public bool bMultiple;
    public bool bTransColor;
    public int colorTrans;
    public byte byTolerance;
    public byte byMinWhite;
    public byte byChoke;
    public bool bNonBleed;
    public byte bySaturation;
    public byte byBrightness;
    public byte byContrast;
    public int iCyanBalance;
    public int iMagentaBalance;
    public int iYellowBalance;
    public int iBlackBalance;
    /// <summary>
    /// XmlElement renames only the XML element, so saved files use iGreenBalance and iOrangeBalance
    /// while the native layout is unaffected; XmlSerializer skips elements it does not know, so a
    /// file using the field names leaves these fields at their defaults.
    /// </summary>
    [XmlElement(ElementName = "iGreenBalance")]
    public int iSpecial1Balance;

    [XmlElement(ElementName = "iOrangeBalance")]
    public int iSpecial2Balance;
    public bool bUniPrint;
    public int uiInkColor;
    public int uiInkSpecial;
    public int uiInkWhite;
    public int uiCopies;
    #region ARPデータオプション
    public const int FileNameLen = 260;
    public const int JobNameLen = 128;
    public const int PlatenSizeLen = 8;
    public const int DateTimeLen = 20;

    /// <summary>
    /// Structs cannot declare a parameterless constructor in this language version, so the ignored
    /// int selects this one; unlike default(GTDATA), strings start empty rather than null, and
    /// bySubInk, byWInkVer and byDoublePrint start at 1.
    /// </summary>
    public GTDATA(int dummy)
    {
        this.szJobName = "";
        this.szDateTime = "";
        this.byPrintMethod = 0;
        this.szPlatenSize = "";
        this.bPlatenHeight = false;
        this.byPlatenHeightPos = 0;
        this.byInk = 0;
        this.bySubInk = 1;
        this.byWInkVer = 1;
        this.byColorMode = 0;
        this.bEcoMode = false;
        this.byResolution = 0;
        this.byHighlight = 0;
        this.byMask = 0;
        this.byInkVolume = 0;
        this.byDoublePrint = 1;
        this.uiTime = 0;
        this.uiWhiteness = 0;
        this.bDivide = false;
        this.byDivideSpan = 0;
        this.bPause = false;
        this.byPauseSpan = 0;
        this.bMaterialBlack = false;
        this.bMultiple = false;
        this.bTransColor = false;
        this.colorTrans = 0;
        this.byTolerance = 0;
        this.byMinWhite = 0;
        this.byChoke = 0;
        this.bNonBleed = false;
        this.bySaturation = 0;
        this.byBrightness = 0;
        this.byContrast = 0;
        this.iCyanBalance = 0;
        this.iMagentaBalance = 0;
        this.iYellowBalance = 0;
        this.iBlackBalance = 0;
        this.iSpecial1Balance = 0;
        this.iSpecial2Balance = 0;
        this.bUniPrint = false;
        this.uiInkColor = 0;
        this.uiInkSpecial = 0;
        this.uiInkWhite = 0;
        this.uiCopies = 0;
    }
    #endregion
}
