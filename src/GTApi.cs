/*
 * Declares the native printing library's entry points and adds thin wrappers that supply default
 * arguments or turn exceptions into negative return codes. Every native call returns an int
 * result, and string parameters on entries marked Unicode cross as UTF-16. The handle that
 * OpenPrinter writes into hHandle is what ConfigOption, the ProcessImage calls and ClosePrinter
 * take, so a print session runs open, process, close. PrintBitmap and PrintFile reshape the image
 * rectangle before calling native code, and PrintBitmap creates and frees a GDI bitmap around its
 * call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// GTX-6SP印刷アプリケーションAPI関数を扱うクラス
/// </summary>
class GTApi
{
    #region インポート
    /// <summary>
    /// Private so callers go through CheckStatus, which adds exception handling.
    /// </summary>
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPCheckStatus")]
    private static extern int _CheckStatus();
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPGetCustom")]
    public static extern int GetCustom();
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPEnumPrinters")]
    public static extern int EnumPrinters(EnumDelegate EnumPrinterProc);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPConfigOption")]
    public static extern int ConfigOption(IntPtr hHandle, ref GTOPTION Option);

    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPCheckOption")]
    public static extern int CheckOption(GTOPTION Option);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPCalcOption")]
    public static extern int CalcOption(GTOPTION Option, ref int nPrintTime, ref int nWhitness);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPOpenPrinter", CharSet=CharSet.Unicode)]
    public static extern int OpenPrinter(ref IntPtr hHandle, String szPrinter, GTOPTION Option);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPClosePrinter")]
    public static extern int ClosePrinter(IntPtr hHandle);

    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPProcessImage")]
    public static extern int ProcessImage(IntPtr hHandle, Size szBits, byte[] pBits, int iY);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPProcessImage_RGBA")]
    public static extern int ProcessImage_RGBA(IntPtr hHandle, Size szBits, byte[] pBits, int iY, bool bWhiteConv);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPProcessImage_RGBA_SP")]
    public static extern int ProcessImage_RGBA_SP(IntPtr hHandle, Size szBits, byte[] pBits, byte[] pSpBits, int iY, bool bWhiteConv);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPProcessBitmap")]
    public static extern int ProcessBitmap(IntPtr hHandle, IntPtr hBitmap, int iY);
    
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPPrintBitmap", CharSet=CharSet.Unicode)]
    private static extern int _PrintBitmap(String szPrinter, GTOPTION Option, Rectangle rcImage, IntPtr hBitmap);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPPrintFile", CharSet=CharSet.Unicode)]
    private static extern int _PrintFile(String szPrinter, GTOPTION Option, Rectangle rcImage, String szFile, bool bWhite);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPPrintData_AJD", CharSet=CharSet.Unicode)]
    public static extern int PrintData_AJD(String szPrinter, String szArpFile, byte byAutoJobDelete);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPPrintData", CharSet=CharSet.Unicode)]
    public static extern int PrintData(String szPrinter, String szArpFile, String szJobName);

    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPExtractData", CharSet=CharSet.Unicode)]
    public static extern int ExtractData(String ArpFile, ref GTDATA Data, String szImgFile, Size szLimit);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPPrintTime", CharSet = CharSet.Unicode)]
    public static extern int PrintTime(String szArpFile, String szTimeFile);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPAddPreview", CharSet=CharSet.Unicode)]
    public static extern int AddPreview(String szArpFile, String szPreviewFile, String szArpFileOut);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPStackData", CharSet = CharSet.Unicode)]
    public static extern int StackData(String szArpFileIn1, String szArpFileIn2, int nWait, String szArpFileOut);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPMergeData", CharSet=CharSet.Unicode)]
    public static extern int MergeData(String szArpFileIn1, String szArpFileIn2, String szArpFileOut);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPGatherData", CharSet = CharSet.Unicode)]
    public static extern int GatherData(String szArpFileIn1, String szArpFileIn2, String szArpFileOut);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPSeparateData", CharSet=CharSet.Unicode)]
    public static extern int SeparateData(String szArpFileIn, String szArpFileOut1, String szArpFileOut2);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPModifyDivide2", CharSet = CharSet.Unicode)]
    public static extern int ModifyDivide2(String szArpFileIn, String szArpFileOut, byte byDivide1, byte byDivide2);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPPolyEData", CharSet = CharSet.Unicode)]
    public static extern int PolyEData(String szArpFileIn, String szArpFileOut, int nType);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPStackData_MMB", CharSet = CharSet.Unicode)]
    public static extern int StackData_MMB(String szArpFileIn1, String szArpFileIn2, int nWait, byte byHighlight, String szArpFileOut);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPReversalData", CharSet = CharSet.Unicode)]
    public static extern int ReversalData(String szArpFileIn, String szArpFileOut, byte byDoublePrint);

    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPControlPrinter", CharSet=CharSet.Unicode)]
    public static extern int ControlPrinter(String szPrinter, int nType, int nParam1, int nParam2);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPGetStatus", CharSet=CharSet.Unicode)]
    public static extern int GetStatus(String szPrinter, String szStatFile, String szOptFile, String szMaintFile);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPGetNumber", CharSet = CharSet.Unicode)]
    public static extern int GetNumber(String szPrinter, String szDigitFile, String szSerialFile, String szMacFile);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPGetLog", CharSet = CharSet.Unicode)]
    public static extern int GetLog(String szPrinter, String szFile);
    [DllImport("GTX6SPApi.dll", EntryPoint = "GTX6SPPickLog", CharSet = CharSet.Unicode)]
    public static extern int PickLog(String szLogFile, String szPrintFile, String szOperFile, String szMaintFile, long timeStart, long timeEnd);
    
    /// <summary>
    /// Frees the GDI handle made by Bitmap.GetHbitmap, which the .NET garbage collector does not
    /// track.
    /// </summary>
    [DllImport("gdi32.dll")]
    static extern bool DeleteObject(IntPtr hObject);
    #endregion

    /// <summary>
    /// プリンタデバイスの状態を取得する API
    /// </summary>
    public static int CheckStatus()
    {
        // Any managed exception from the call, such as a failure to load the library or find the
        // entry point, becomes -2001 instead of propagating.
        try
        {
            return _CheckStatus();
        }
        catch
        {
            return -2001;
        }
    }
    public static int ProcessImage_RGBA(IntPtr hHandle, Size szBits, byte[] pBits, int iY)
    {
        // Four-argument form; bWhiteConv defaults to false.
        return ProcessImage_RGBA(hHandle, szBits, pBits, iY, false);
    }
    public static int ProcessImage_RGBA_SP(IntPtr hHandle, Size szBits, byte[] pBits, byte[] pSpBits, int iY)
    {
        return ProcessImage_RGBA_SP(hHandle, szBits, pBits, pSpBits, iY, false);
    }

    /// <summary>
    /// Bitmap オブジェクトを印刷する API
    /// </summary>
    public static int PrintBitmap(String szPrinter, GTOPTION Option, Rectangle rcImage, Bitmap bitmap)
    {
        // Width and Height become the inclusive right and bottom edges: X=10, Width=100 gives 109,
        // the last column covered, and the same for Y with Height. rcImage is a copy, so the
        // caller's rectangle is unchanged.
        rcImage.Width += rcImage.X - 1;
        rcImage.Height += rcImage.Y - 1;
        try
        {
            // GetHbitmap makes a new GDI bitmap that this method owns and deletes once the native
            // call returns or throws.
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return _PrintBitmap(szPrinter, Option, rcImage, hBitmap);
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
        catch
        {
            // Any exception in this block, including one from GetHbitmap, is reported as -1999.
            return -1999;
        }
    }

    /// <summary>
    /// 画像ファイルを印刷する API
    /// </summary>
    public static int PrintFile(String szPrinter, GTOPTION Option, Rectangle rcImage, String szFile)
    {
        // The four-argument form passes false for bWhite.
        return PrintFile(szPrinter, Option, rcImage, szFile, false);
    }

    /// <summary>
    /// 画像ファイルを印刷する API
    /// </summary>
    public static int PrintFile(String szPrinter, GTOPTION Option, Rectangle rcImage, String szFile, bool bWhite)
    {
        // Same edge conversion as PrintBitmap; rcImage is a local copy.
        rcImage.Width += rcImage.X - 1;
        rcImage.Height += rcImage.Y - 1;
        try
        {
            return _PrintFile(szPrinter, Option, rcImage, szFile, bWhite);
        }
        catch
        {
            return -1999;
        }
    }

    /// <summary>
    /// ARPファイルを印刷する API
    /// </summary>
    public static int PrintData(String szPrinter, String szArpFile)
    {
        // Passes null for the job name, which marshals as a null pointer.
        return PrintData(szPrinter, szArpFile, null);
    }

    /// <summary>
    /// LPTStr marshals the name as a UTF-16 string on Windows, and the bool result goes back to the
    /// native caller as a 4-byte value.
    /// </summary>
    public delegate bool EnumDelegate([MarshalAs(UnmanagedType.LPTStr)]String szItem);
}
