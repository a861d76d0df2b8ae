/*
 * Holds the print settings that a settings XML file gives and that OpenPrinter takes, in a fixed
 * native layout like GTDATA's: Pack = 1, strings as fixed inline character buffers, bool fields as
 * 4-byte values. Only the fields the program uses are here.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// プリンター設定オプションの格納先クラス
/// </summary>
[ Serializable()]
[ StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct GTOPTION
{
    /// <summary>出力先のARPファイル名; 空ならプリンタへ送る</summary>
    [ MarshalAs (UnmanagedType.ByValTStr, SizeConst=GTDATA.FileNameLen)]
    public string szFileName;
    /// <summary>プリンタに対する印刷要求のタイトル用の文字列</summary>
    [ MarshalAs (UnmanagedType.ByValTStr, SizeConst=GTDATA.JobNameLen)]
    public string szJobName;
    public byte byPlatenSize;
    public byte byInk;
    public byte byWInkVer;
    public byte byHighlight;
    public byte byChoke;
    public byte byDoublePrint;
    public bool bPause;
    public bool bDivide;
    public bool bMultiple;
    public bool bUniPrint;
    public byte byTransLayer;
    /// <summary>byTransLayer 2 で透過部分を示すARPファイル名</summary>
    [ MarshalAs (UnmanagedType.ByValTStr, SizeConst=GTDATA.FileNameLen)]
    public string szTransFile;
    public int uiReserved1;
    public int uiReserved2;

    /// <summary>
    /// As GTDATA(int): strings start empty rather than null, and byWInkVer and byDoublePrint at 1.
    /// </summary>
    public GTOPTION(int dummy)
    {
        this.szFileName = "";
        this.szJobName = "";
        this.byPlatenSize = 0;
        this.byInk = 0;
        this.byWInkVer = 1;
        this.byHighlight = 0;
        this.byChoke = 0;
        this.byDoublePrint = 1;
        this.bPause = false;
        this.bDivide = false;
        this.bMultiple = false;
        this.bUniPrint = false;
        this.byTransLayer = 0;
        this.szTransFile = "";
        this.uiReserved1 = 0;
        this.uiReserved2 = 0;
    }
}
