/*
 * Runs one printer-tool command from a command line: Run parses the arguments into the shared
 * paser field, then calls a Check method and an Execute method chosen by the command word stored
 * under the empty key. Each step returns 0 or more on success and a negative code on failure, and
 * the first negative value stops the chain and is returned. Check methods also rewrite arguments,
 * most notably turning N (an IP address or host name) into P, so an Execute method is only correct
 * after its matching Check has run. PRINT loads options from XML, converts a PNG with GDI+ colour
 * matrices and sends the rotated, placed image to GTApi in 600-row strips, with optional temp-file
 * passes for reversal, poly, MMB and white/colour separation. The other commands mostly forward
 * validated paths and printer names to a single GTApi call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using System.Reflection;

/// <summary>
/// One instance handles one command line, because the parsed arguments, including values the Check
/// methods write back, live in the single paser field.
/// </summary>
internal class Command
{
    /// <summary>
    /// Parsed arguments indexed by key. The empty key "" holds the command word. Check methods
    /// write P here and Execute methods read it.
    /// </summary>
    private Arguments paser;

    public Command()
    {
        paser = new Arguments();
    }

    /// <summary>
    /// Chains Parse, Check and Execute, and stops at the first negative result. For example, a
    /// Parse result of -5 comes back as -3005 and neither later step runs.
    /// </summary>
    public int Run(string[] args)
    {
        int cmd =paser.Parse(args);
        // Moves parser failures into the -3000 range so they are not confused with codes from
        // GTApi or the print helpers.
        if(cmd < 0)
            cmd -= 3000;
        if(cmd >= 0)
            cmd = Check();
        if(cmd >= 0)
            cmd = Execute();
        return cmd;
    }
    /// <summary>
    /// Validates the arguments for the command word and returns 0 or a negative code specific to
    /// that command.
    /// </summary>
    private int Check()
    {
        // A missing command word is accepted only when no key other than "" was given. Execute
        // then does nothing, so Run returns 0.
        if(paser[""].IsNullOrEmpty())
        {
            if(paser.AllowKeys(""))
                return 0;
            else
                return -3001;
        }

        // The command word is matched without regard to case. Commands that take the same keys
        // share one checker, for example the seven control commands and the three button commands.
        switch(paser[""].ToUpper())
        {
        case "PRINT":           return CheckPrint();
        case "SEND":            return CheckSend();
        case "EXTRACT":         return CheckExtract();
        case "PRINTTIME":       return CheckPrintTime();
        case "MERGE":           return CheckMerge();
        case "GATHER":          return CheckGather();
        case "SEPARATE":        return CheckSeparate();
        case "CIRCULATION":     return CheckControl();
        case "AUTOCLEANING":    return CheckControl();
        case "PRINTDISABLE":    return CheckControl();
        case "PRINTENABLE":     return CheckControl();
        case "MENULOCK":        return CheckControl();
        case "MENUUNLOCK":      return CheckControl();
        case "FLUSH":           return CheckControl();
        case "STATUS":          return CheckStatus();
        case "NUMBER":          return CheckNumber();
        case "GETLOG":          return CheckGetLog();
        case "PICKLOG":         return CheckPickLog();
        case "OKBUTTON":        return CheckButton();
        case "CANCELBUTTON":    return CheckButton();
        case "PLATENBUTTON":    return CheckButton();
        case "PRINTSTART":      return CheckStart();
        case "PLATENHEIGHT":    return CheckHeight();
        case "CONNECTPLATEN":   return CheckPlaten();
        case "DISCONNECTPLATEN":return CheckPlaten();
        default:                return -3002;
        }
    }
    /// <summary>
    /// Runs the command already validated by Check. The integers passed to ExecuteControl,
    /// ExecuteButton and ExecutePlaten select the action in GTApi. A word accepted in Check but
    /// missing here would fall through to -3003, so both switches must list the same words.
    /// </summary>
    private int Execute()
    {
        if(paser[""].IsNullOrEmpty())
            return 0;

        switch(paser[""].ToUpper())
        {
        case "PRINT":           return ExecutePrint();
        case "SEND":            return ExecuteSend();
        case "EXTRACT":         return ExecuteExtract();
        case "PRINTTIME":       return ExecutePrintTime();
        case "MERGE":           return ExecuteMerge();
        case "GATHER":          return ExecuteGather();
        case "SEPARATE":        return ExecuteSeparate();
        case "CIRCULATION":     return ExecuteControl(0);
        case "AUTOCLEANING":    return ExecuteControl(1);
        case "PRINTDISABLE":    return ExecuteControl(2);
        case "PRINTENABLE":     return ExecuteControl(3);
        case "MENULOCK":        return ExecuteControl(4);
        case "MENUUNLOCK":      return ExecuteControl(5);
        case "FLUSH":           return ExecuteControl(7);
        case "STATUS":          return ExecuteStatus();
        case "NUMBER":          return ExecuteNumber();
        case "GETLOG":          return ExecuteGetLog();
        case "PICKLOG":         return ExecutePickLog();
        case "OKBUTTON":        return ExecuteButton(6);
        case "CANCELBUTTON":    return ExecuteButton(3);
        case "PLATENBUTTON":    return ExecuteButton(2);
        case "PRINTSTART":      return ExecuteStart();
        case "PLATENHEIGHT":    return ExecuteHeight();
        case "CONNECTPLATEN":   return ExecutePlaten(0);
        case "DISCONNECTPLATEN":return ExecutePlaten(1);
       default:                return -3003;
        }
    }

    private int CheckPrint()
    {
        if(!paser.AllowKeys("","X","I","A","AW","AC","P",
            "N","L","O","S","R","W","D",
            "MMB","MMC","POLY","REVERSAL"))
            return -3101;

        if(!paser["X"].IsFileExist())
            return -3102;

        if(!paser["I"].IsFileExist(".png"))
            return -3103;

        if(paser["P"].IsExist() && paser["N"].IsExist())
            return -3104;

        // The '!' applies only to the printer group, so this fails when both groups are given or
        // neither is. Exactly one of a printer target or file output is therefore required. For
        // example, P with A gives false^true, which returns -3104.
        if(!(paser["P"].IsExist() || paser["N"].IsExist())
            ^ (paser["A"].IsExist() || paser["AW"].IsExist() || paser["AC"].IsExist()))
            return -3104;

        if(paser["P"].IsExist())
        {
            if(!paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
                return -3105;
        }
        else if(paser["N"].IsExist())
        {
            // An IP address is copied into P unchanged, and a host name is resolved to its
            // address. ExecutePrint reads only P, never N.
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -3118;
        }
        else
        {
            if(paser["A"].IsExist() && !paser["A"].IsFilePath())
                return -3106;
            if(paser["AW"].IsExist() && !paser["AW"].IsFilePath())
                return -3113;
            if(paser["AC"].IsExist() && !paser["AC"].IsFilePath())
                return -3114;
            // File output still needs a driver name for OpenPrinter, so the dummy driver is used
            // and the output path is carried in Option.szFileName.
            paser["P"] = CmdApi.DummyDriver;
        }

        if(paser["L"].IsExist() && paser["O"].IsExist())
            return -3116;

        // L is either an eight-character integer, read later as two four-character fields (X, then
        // Y), or a point.
        if(paser["L"].IsExist() && !paser["L"].IsInteger(8) && !paser["L"].IsPoint())
            return -3107;

        if(paser["O"].IsExist() && !paser["O"].IsPoint())
            return -3117;

        // Exactly one of S (eight-character width and height) or R (four-character ratio) must be
        // present.
        if(!(paser["S"].IsExist() ^ paser["R"].IsExist()))
            return -3108;

        if(paser["S"].IsExist())
        {
            if(!paser["S"].IsInteger(8))
                return -3109;
        }
        else
        {
            if(!paser["R"].IsInteger(4))
                return -3110;
        }

        if(!paser["W"].IsBoolean())
            return -3111;

        if(paser["D"].IsExist() && !paser["D"].IsInteger())
            return -3112;

        // Counts the mode flags that are set to true and allows at most one, so the dispatch order
        // in ExecutePrint never has to choose between two of them.
        if((paser["MMB"].ToBoolean() ? 1 : 0) +
            (paser["MMC"].ToBoolean() ? 1 : 0) +
            (paser["POLY"].ToBoolean() ? 1 : 0) +
            (paser["REVERSAL"].ToBoolean() ? 1 : 0) > 1)
            return -3115;

        return 0;
    }
    /// <summary>
    /// Builds the image rectangle in printer pixels, chooses one of the four print paths, then, if
    /// AW or AC was given, splits the finished job into white and colour files.
    /// </summary>
    private int ExecutePrint()
    {
        string szPrinter = paser["P"];
        string szFile = paser["X"].ToFilePath();
        GTOPTION Option = new GTOPTION(0);
        // Option is filled from the X file. Every later step reads its ink, choke, highlight and
        // pause settings.
        if(!Utility.LoadXML(szFile, ref Option))
            return -3201;
        string szFileA = paser["A"].ToFilePath();
        string szFileW = paser["AW"].ToFilePath();
        string szFileC = paser["AC"].ToFilePath();
        // When only AW or AC is requested, the combined job still has to exist before it can be
        // split, so it is written to a temp file and deleted later.
        if(szFileA == null && (szFileW != null || szFileC != null))
            Option.szFileName = Path.GetTempFileName();
        else
            Option.szFileName = szFileA;

        FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        szFile = paser["I"].ToFilePath();
        Option.szJobName = Path.GetFileName(szFile);
        Option.uiReserved1 = 0x00000005;
        Option.uiReserved2 = fvInfo.FileMajorPart << 24
            | fvInfo.FileMinorPart << 16
            | fvInfo.FileBuildPart << 8
            | fvInfo.FilePrivatePart << 0;
        int dpi = CmdApi.GetPrintScale(Option);
        // D is in degrees. For example, 90 gives π/2 radians. This is later used to rotate the
        // rectangle about its centre.
        double angle = paser["D"].ToInteger() * Math.PI / 180;

        Rectangle rcImage = new Rectangle();
        if(paser["S"].IsExist())
        {
            // S values are treated as tenths of a millimetre, 254 to the inch. For example, if the
            // scale is 1200 dpi, a width of 1000 gives 1200*1000/254 = 4724 pixels after integer
            // division.
            rcImage.Width = dpi * paser["S"].ToInteger(0, 4) / 254;
            rcImage.Height = dpi * paser["S"].ToInteger(4, 4) / 254;
        }
        else
        {
            try
            {
                // R is in thousandths. For example, R=500 gives 0.5, and a 2000-pixel-wide image
                // at 300 ppi then becomes 1200*0.5*2000/300 = 4000 pixels at 1200 dpi.
                double scale = (double)paser["R"].ToInteger() / 1000;
                Image image = Image.FromFile(szFile);
                rcImage.Width = (int)(dpi * scale * image.Width / image.HorizontalResolution);
                rcImage.Height = (int)(dpi * scale * image.Height / image.VerticalResolution);
                image.Dispose();
            }
            catch
            {
                // This catches a failure to load the image, including the case where the file is
                // not an image, and returns -3202.
                return -3202;
            }
        }

        if(paser["L"].IsExist())
        {
            if(paser["L"].IsInteger(8))
            {
                // Absolute placement. The two four-character fields of L use the same
                // tenth-of-millimetre conversion as S.
                rcImage.X = dpi * paser["L"].ToInteger(0, 4) / 254;
                rcImage.Y = dpi * paser["L"].ToInteger(4, 4) / 254;
            }
            else
            {
                Point point = paser["L"].ToPoint().Value;
                rcImage.X = dpi * point.X / 254;
                rcImage.Y = dpi * point.Y / 254;
            }
        }
        else
        {
            Size sizePlaten = CmdApi.GetPlatenScale(Option);
            // Centres the image horizontally on the platen. For example, a platen 4000 pixels wide
            // and an image 3000 pixels wide give X=500.
            int centerX = (sizePlaten.Width - rcImage.Width) / 2;
            
            if(paser["O"].IsExist())
            {
                Point point = paser["O"].ToPoint().Value;
                // O is an offset: X is added to the centred position, and Y is measured from the
                // top of the platen.
                rcImage.X = dpi * point.X / 254 + centerX;
                rcImage.Y = dpi * point.Y / 254;
            }
            else
            {
                // With no offset, the rotated bounding box is moved down so that its top edge sits
                // at row 0.
                Rectangle rect = ((RectangleF)rcImage).RotatesAtCenter(angle).RectangeF().Spread();
                rcImage.X = centerX;
                rcImage.Y = -rect.Top;
            }
        }

        bool bWhite = paser["W"].ToBoolean();
        bool bReversal = paser["REVERSAL"].ToBoolean();
        bool bPoly = paser["POLY"].ToBoolean();
        bool bMMB = paser["MMB"].ToBoolean();
        // MMC runs through the MMB path with 4 added to the choke and the MMC flag set in
        // uiReserved1.
        if(paser["MMC"].ToBoolean())
        {
            bMMB = true;
            Option.byChoke += 4;
            Option.uiReserved1 |= CmdApi.ConfigMMC;
        }

        int cmd = 0;

        // Only one mode can be set after CheckPrint, so this order matters only for MMC, which was
        // merged into bMMB above.
        if(bReversal)
            cmd = PrintFile_Reversal(szPrinter, Option, rcImage, szFile, bWhite, angle);
        else if(bPoly)
            cmd = PrintFile_Poly(szPrinter, Option, rcImage, szFile, bWhite, angle);
        else if(bMMB)
            cmd = PrintFile_MMB(szPrinter, Option, rcImage, szFile, bWhite, angle);
        else
            cmd = PrintFile(szPrinter, Option, rcImage, szFile, bWhite, angle);

        if(cmd < 0)
        {
            // Removes the temp combined job created above when the print fails. A file path the
            // user asked for is left in place.
            if(szFileA == null && (szFileW != null || szFileC != null))
                File.Delete(Option.szFileName);
            return cmd;
        }

        // With no AW or AC, the job has already been printed or written to A, so the result is
        // returned as is.
        if(szFileW == null && szFileC == null)
            return cmd;
        string szSrc = Option.szFileName;
        string szDst1 = szFileW != null ? szFileW : Path.GetTempFileName();
        string szDst2 = szFileC != null ? szFileC : Path.GetTempFileName();

        // Splits the combined job into white and colour parts. An output the user did not request
        // goes to a temp file that is deleted below, and the combined file is kept only if A named
        // it.
        cmd = GTApi.SeparateData(szSrc, szDst1, szDst2);
        
        if(szFileC == null)
            File.Delete(szDst2);
        if(szFileW == null)
            File.Delete(szDst1);
        if(szFileA == null)
            File.Delete(szSrc);

        return cmd;
    }
    /// <summary>
    /// Renders to a temp file through the dummy driver with the reversal flag set, which makes
    /// PrintFile mirror the bitmap. It then converts the result with ReversalData and either sends
    /// it to szPrinter or copies it to the requested output file. The option must have bPause set.
    /// </summary>
    private int PrintFile_Reversal(string szPrinter, GTOPTION Option, 
        Rectangle rcImage, string szFile, bool bWhite, double angle)
    {
        if(!Option.bPause)
            return -1119;

        string szTemp = Path.GetTempFileName();
        string szDst = Path.GetTempFileName();
        string szDst2 = Option.szFileName;
        Option.szFileName = szTemp;
        Option.uiReserved1 |= CmdApi.ConfigReversal;
        int cmd = PrintFile(CmdApi.DummyDriver, Option, 
            rcImage, szFile, bWhite, angle);
        if(cmd < 0)
        {
            File.Delete(szTemp);
            File.Delete(szDst);
            return cmd;
        }

        // byDoublePrint is passed through to the conversion step.
        cmd = GTApi.ReversalData(szTemp, szDst, Option.byDoublePrint);
        if(cmd < 0)
        {
            File.Delete(szTemp);
            File.Delete(szDst);
            return cmd;
        }

        // A null output name means the job goes to the printer, with "No Name" used when the job
        // name is empty.
        if(szDst2 == null)
            cmd = GTApi.PrintData(szPrinter, szDst, 
                Option.szJobName.IsNullOrEmpty() 
                ? "No Name" : Option.szJobName);
        else
            File.Copy(szDst, szDst2, true);

        File.Delete(szTemp);
        File.Delete(szDst);

        return cmd;
    }
    /// <summary>
    /// Poly path. Ink must be 1 or 2, and highlight must be one of 5, 7, 9, 11 or 13. Ink 2 also
    /// requires pause, and divide, multiple and uni-print are all rejected. The image is rendered
    /// at highlight 5, and PolyEData then applies the requested level.
    /// </summary>
    private int PrintFile_Poly(string szPrinter, GTOPTION Option, 
        Rectangle rcImage, string szFile, bool bWhite, double angle)
    {
        if(!Option.byInk.BelongTo(1, 2))
            return -1106;
        if(!Option.byHighlight.BelongTo(5, 7, 9, 11, 13))
            return -1108;
        if(!Option.bPause && Option.byInk == 2)
            return -1119;
        if(Option.bDivide)
            return -1136;
        if(Option.bMultiple)
            return -1113;
        if(Option.bUniPrint)
            return -1126;

        string szTemp = Path.GetTempFileName();
        string szDst = Path.GetTempFileName();
        // Maps highlight 5, 7, 9, 11, 13 to modes 0 to 4. For example, 9 gives (9-5)/2 = 2.
        int mode = (Option.byHighlight - 5) / 2;
        string szDst2 = Option.szFileName;
        Option.szFileName = szTemp;
        Option.byHighlight = 5;

        int cmd = PrintFile(CmdApi.DummyDriver, Option, 
            rcImage, szFile, bWhite, angle);
        if(cmd < 0)
        {
            File.Delete(szTemp);
            File.Delete(szDst);
            return cmd;
        }

        cmd = GTApi.PolyEData(szTemp, szDst, mode);
        if(cmd < 0)
        {
            File.Delete(szTemp);
            File.Delete(szDst);
            return cmd;
        }

        if(szDst2 == null)
            cmd = GTApi.PrintData(szPrinter, szDst,
                Option.szJobName.IsNullOrEmpty() 
                ? "No Name" : Option.szJobName);
        else
            File.Copy(szDst, szDst2, true);

        File.Delete(szTemp);
        File.Delete(szDst);
        return cmd;
    }
    /// <summary>
    /// MMB path, which requires ink 2 with no multiple, pause or divide. It renders twice, first
    /// with choke 10 and then with the configured choke, and stacks one separated part of the first
    /// render onto the second.
    /// </summary>
    private int PrintFile_MMB(string szPrinter, GTOPTION Option, 
        Rectangle rcImage, string szFile, bool bWhite, double angle)
    {
        if(Option.byInk != 2)
            return -1106;
        if(Option.bMultiple)
            return -1113;
        if(Option.bPause)
            return -1119;
        if(Option.bDivide)
            return -1136;

        string szTemp1 = Path.GetTempFileName();
        string szTemp2 = Path.GetTempFileName();
        string szDst = Path.GetTempFileName();
        byte byChoke = Option.byChoke;
        string szDst2 = Option.szFileName;
        Option.szFileName = szTemp1;
        // The first render uses a fixed choke of 10. The configured value is saved above and
        // restored before the second render.
        Option.byChoke = 10;
        int cmd = PrintFile(CmdApi.DummyDriver, Option, 
            rcImage, szFile, bWhite, angle);
        if(cmd < 0)
        {
            File.Delete(szTemp1);
            File.Delete(szTemp2);
            File.Delete(szDst);
            return cmd;
        }

        // The first render is split here into szTemp2 and szDst. This must happen before the
        // second render, because that render overwrites szTemp1. szDst is overwritten again by
        // StackData_MMB.
        cmd = GTApi.SeparateData(szTemp1, szTemp2, szDst);
        if(cmd < 0)
        {
            File.Delete(szTemp1);
            File.Delete(szTemp2);
            File.Delete(szDst);
            return cmd;
        }

        Option.byChoke = byChoke;
        cmd = PrintFile(CmdApi.DummyDriver, Option, 
            rcImage, szFile, bWhite, angle);
        if(cmd < 0)
        {
            File.Delete(szTemp1);
            File.Delete(szTemp2);
            File.Delete(szDst);
            return cmd;
        }

        // Stacks szTemp2, separated from the choke-10 render, with the second render in szTemp1,
        // passing 0 and the highlight, and writes the result to szDst.
        cmd = GTApi.StackData_MMB(szTemp2, szTemp1, 0, Option.byHighlight, szDst);
        if(cmd < 0)
        {
            File.Delete(szTemp1);
            File.Delete(szTemp2);
            File.Delete(szDst);
            return cmd;
        }

        if(szDst2 == null)
            cmd = GTApi.PrintData(szPrinter, szDst,
                Option.szJobName.IsNullOrEmpty() 
                ? "No Name" : Option.szJobName);
        else
            File.Copy(szDst, szDst2, true);

        File.Delete(szTemp1);
        File.Delete(szTemp2);
        File.Delete(szDst);

        return cmd;
    }
    /// <summary>
    /// Loads the PNG, mirrors it if the reversal flag is set, and prints it in one of three ways.
    /// An image without alpha is printed as BGR, ink 0 is printed as BGRA, and any other ink with
    /// alpha is printed in two passes: an alpha mask first, then colour.
    /// </summary>
    private int PrintFile(string szPrinter, GTOPTION Option, 
        Rectangle rcImage, string szFile, bool bWhite, double angle)
    {
        int cmd = 0;

        // The extension check ignores case, so ".png" and ".PNG" both pass. Any other extension
        // returns -2001 before the file is opened.
        if(Path.GetExtension(szFile).ToUpper() != ".PNG")
            return -2001;

        Bitmap bmpImage;
        try
        {
            bmpImage = new Bitmap(szFile);
        }
        catch
        {
            return -2002;
        }

        if((Option.uiReserved1 & CmdApi.ConfigReversal) != 0)
            bmpImage.RotateFlip(RotateFlipType.RotateNoneFlipX);

        // For both single-pass branches, byTransLayer is forced to 0 during the print and then
        // restored.
        if(!Image.IsAlphaPixelFormat(bmpImage.PixelFormat))
        {
            byte byTransLayer = Option.byTransLayer;
            Option.byTransLayer = 0;
            using(Bitmap bmpBGR = BitmapBGR(bmpImage, bWhite))
                cmd = PrintImage(szPrinter, Option, rcImage, angle, bmpBGR);
            Option.byTransLayer = byTransLayer;
        }
        else if(Option.byInk == 0)
        {
            byte byTransLayer = Option.byTransLayer;
            Option.byTransLayer = 0;
            using(Bitmap bmpBGRA = BitmapBGRA(bmpImage, bWhite))
                cmd = PrintImage(szPrinter, Option, rcImage, angle, bmpBGRA);
            Option.byTransLayer = byTransLayer;
        }
        else
        {
            // First pass: the alpha mask is rendered through the dummy driver into a temp file
            // with byTransLayer 1. Second pass: the colour image goes to the real target with
            // byTransLayer 2 and szTransFile pointing at that mask file. The temp file is deleted
            // after both passes.
            string szTempFile = Path.GetTempFileName();
            string szFileName = Option.szFileName;
            Option.byTransLayer = 1;
            Option.szFileName = szTempFile;
            using(Bitmap bmpAlpha = BitmapAlpha(bmpImage))
                cmd = PrintImage(CmdApi.DummyDriver, Option, 
                    rcImage, angle, bmpAlpha);
            if(cmd < 0)
            {
                bmpImage.Dispose();
                File.Delete(szTempFile);
                return cmd;
            }
            Option.byTransLayer = 2;
            Option.szTransFile = szTempFile;
            Option.szFileName = szFileName;
            using(Bitmap bmpBGR = BitmapBGR(bmpImage, bWhite))
                cmd = PrintImage(szPrinter, Option, rcImage, angle, bmpBGR);
            Option.byTransLayer = 1;
            Option.szTransFile = "";
            File.Delete(szTempFile);
        }
        bmpImage.Dispose();

        return cmd;
    }
    /// <summary>
    /// Swaps the red and blue channels and keeps alpha. In a GDI+ colour matrix, each row is an
    /// input channel and each column an output channel, so row 0 sends red to blue.
    /// </summary>
    private Bitmap BitmapBGRA(Bitmap bmp, bool bWhite)
    {
        float[][] mat ={
            new float[] {0, 0, 1, 0, 0},
            new float[] {0, 1, 0, 0, 0},
            new float[] {1, 0, 0, 0, 0},
            new float[] {0, 0, 0, 1, 0},
            new float[] {0, 0, 0, 0, 1}};
        return ConvertImage(mat, bmp, bWhite);
    }
    /// <summary>
    /// Swaps red and blue like BitmapBGRA, but the alpha row is zero and the last row adds 1 to
    /// alpha. The output is fully opaque and keeps the colour values of pixels that were
    /// transparent.
    /// </summary>
    private Bitmap BitmapBGR(Bitmap bmp, bool bWhite)
    {
        float[][] mat ={
            new float[] {0, 0, 1, 0, 0},
            new float[] {0, 1, 0, 0, 0},
            new float[] {1, 0, 0, 0, 0},
            new float[] {0, 0, 0, 0, 0},
            new float[] {0, 0, 0, 1, 1}};
        return ConvertImage(mat, bmp, bWhite);
    }
    private Bitmap BitmapRGB(Bitmap bmp, bool bWhite)
    {
        float[][] mat ={
            new float[] {1, 0, 0, 0, 0},
            new float[] {0, 1, 0, 0, 0},
            new float[] {0, 0, 1, 0, 0},
            new float[] {0, 0, 0, 0, 0},
            new float[] {0, 0, 0, 1, 1}};
        return ConvertImage(mat, bmp, bWhite);
    }
    /// <summary>
    /// Copies source alpha into R, G and B with opaque output, giving a grey mask. For example,
    /// alpha 255 becomes white, 0 becomes black, and 128 becomes mid grey.
    /// </summary>
    private Bitmap BitmapAlpha(Bitmap bmp)
    {
        float[][] mat ={
            new float[] {0, 0, 0, 0, 0},
            new float[] {0, 0, 0, 0, 0},
            new float[] {0, 0, 0, 0, 0},
            new float[] {1, 1, 1, 0, 0},
            new float[] {0, 0, 0, 1, 1}};
        return ConvertImage(mat, bmp, false);
    }
    /// <summary>
    /// Draws bmp into a new bitmap of the same size through the matrix. The caller owns the
    /// returned bitmap and must dispose of it.
    /// </summary>
    private Bitmap ConvertImage(float[][] matrixElement, Bitmap bmp, bool bWhite)
    {
        ImageAttributes attribute = new ImageAttributes();
        attribute.SetColorMatrix(new ColorMatrix(matrixElement));
        if(bWhite)
        {
            // When bWhite is set, pure white pixels become 0xFE grey at each of the 256 alpha
            // levels, so no pixel stays exactly white.
            ColorMap[] colorMap = new ColorMap[256];
            for(int i = 0; i < 256; i++)
            {
                colorMap[i] = new ColorMap();
                colorMap[i].OldColor = Color.FromArgb(i, 0xFF, 0xFF, 0xFF);
                colorMap[i].NewColor = Color.FromArgb(i, 0xFE, 0xFE, 0xFE);
            }
            attribute.SetRemapTable(colorMap);
        }

        int w = bmp.Width;
        int h = bmp.Height;
        Bitmap bmpNew = new Bitmap(w, h);
        Graphics g = Graphics.FromImage(bmpNew);
        g.DrawImage(bmp, new Rectangle(0, 0, w, h),
            0, 0, w, h, GraphicsUnit.Pixel, attribute);
        g.Dispose();
        return bmpNew;
    }
    /// <summary>
    /// Opens the printer, draws the image rotated about its centre into a white strip bitmap the
    /// width of the platen and 600 rows tall, and passes each strip's 24-bit pixels to ProcessImage
    /// along with its starting row. It then closes the printer.
    /// </summary>
    private int PrintImage(string szPrinter, GTOPTION Option, Rectangle rcImage, double angle, Bitmap bmpImage)
    {
        int cmd = 0;
        int dpi = CmdApi.GetPrintScale(Option);
        Size sizePlaten = CmdApi.GetPlatenScale(Option);

        // DrawImage with a point array takes three points: upper-left, upper-right and lower-left.
        // So after offsetting, only the first three rotated corners are kept.
        PointF[] points = ((RectangleF)rcImage).RotatesAtCenter(angle);
        Rectangle rect = points.RectangeF().Spread();
        // Points become relative to the top of the bounding box, which is the first row the loop
        // draws.
        points = points.Offsets(0, -rect.Y);
        Array.Resize(ref points, 3);
        // If the box starts above the platen, the points are moved back up and the box starts at
        // row 0, so the rows above are cut off. For example, Top -50 shifts the points down 50,
        // then up 50, and the loop starts at row 0.
        if(rect.Top < 0)
        {
            points = points.Offsets(0, rect.Top);
            rect.Offset(0, -rect.Top);
        }
        // Clips the box to the last platen row, platen height minus 1, inclusive.
        if(rect.Bottom > sizePlaten.Height - 1)
            rect.Height = sizePlaten.Height - 1 - rect.Top + 1;

        IntPtr hPrinter = IntPtr.Zero;
        cmd = GTApi.OpenPrinter(ref hPrinter, szPrinter, Option);
        if(cmd < 0)
            return cmd;

        Rectangle rcStrip = new Rectangle(0, 0, sizePlaten.Width, 600);
        byte[] img = new byte[rcStrip.Width * rcStrip.Height * 3];
        Bitmap bmpDest = new Bitmap(rcStrip.Width, rcStrip.Height);
        bmpDest.SetResolution(dpi, dpi);
        Graphics gDest = Graphics.FromImage(bmpDest);
        gDest.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
        // Example: a box from row 0 to row 1500 is sent as strips starting at 0, 600 and 1200, and
        // the last strip is cut to 300 rows.
        for(int i = rect.Top; i < rect.Bottom; i += 600)
        {
            if(bmpImage != null)
            {
                gDest.Clear(Color.White);
                gDest.DrawImage(bmpImage, points);
                // The next strip shows the image 600 rows higher, so each strip continues where
                // the previous one ended.
                points = points.Offsets(0, -rcStrip.Height);
            }

            // Only the final strip can be shorter. The shorter height controls both the locked
            // area and how many bytes are copied.
            if(i + 600 > rect.Bottom)
                rcStrip.Height = rect.Bottom - i;
            BitmapData bits = bmpDest.LockBits(rcStrip, 
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            System.Runtime.InteropServices.Marshal.Copy(bits.Scan0, 
                img, 0, rcStrip.Width * rcStrip.Height * 3);
            bmpDest.UnlockBits(bits);
            cmd = GTApi.ProcessImage(hPrinter, rcStrip.Size, img, i);
            if(cmd < 0)
            {
                gDest.Dispose();
                bmpDest.Dispose();
                return cmd;
            }
        }
        gDest.Dispose();
        bmpDest.Dispose();

        cmd = GTApi.ClosePrinter(hPrinter);
        return cmd;
    }

    /// <summary>
    /// SEND: exactly one of P or N, resolved into P as in the other checks. A must be an existing
    /// file and D must be a boolean.
    /// </summary>
    private int CheckSend()
    {
        if(!paser.AllowKeys("","P","N","A","D"))
            return -3301;
        // An empty true branch: the command continues only when exactly one of P or N is given.
        // The same form appears in the other printer checks.
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -3305;

        if(paser["P"].IsExist() 
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -3302;

        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -3306;
        }

        if(!paser["A"].IsFileExist())
            return -3303;
        if(!paser["D"].IsBoolean())
            return -3304;

        return 0;
    }
    private int ExecuteSend()
    {
        string szPrinter = paser["P"];
        string szFile = paser["A"].ToFilePath();
        // Maps D to the type byte: 0 when D is not given (IsNull), 1 for true and 2 for false.
        int type = paser["D"].IsNull() ? 0 : (paser["D"].ToBoolean() ? 1 : 2);
        return GTApi.PrintData_AJD(szPrinter, szFile, (byte)type);
    }

    /// <summary>
    /// EXTRACT: A is an existing job file, and at least one of X (XML output, which may be empty)
    /// or I (PNG path) must be given. S is checked only together with I.
    /// </summary>
    private int CheckExtract()
    {
        if(!paser.AllowKeys("","A","X","I","S"))
            return -3501;
        if(!paser["A"].IsFileExist())
            return -3502;
        if(paser["X"].IsNull() && paser["I"].IsNull())
            return -3503;
        if(paser["X"].IsExist() && !paser["X"].IsEmptyOrFilePath())
            return -3504;
        if(paser["I"].IsExist() && !paser["I"].IsFilePath(".png"))
            return -3505;
        if(paser["I"].IsExist() && paser["S"].IsExist() && !paser["S"].IsInteger(8))
            return -3506;
        return 0;
    }
    /// <summary>
    /// Extracts settings, and optionally a preview image, from the job file A. Without S, the
    /// preview size is Size.Empty.
    /// </summary>
    private int ExecuteExtract()
    {
        string szFile = paser["A"].ToFilePath();
        GTDATA gtData = new GTDATA(0);
        string szImage = null;
        Size sizeImage = Size.Empty;
        if(paser["I"].IsExist())
        {
            szImage = paser["I"].ToFilePath();
            if(paser["S"].IsExist())
                sizeImage = new Size(paser["S"].ToInteger(0, 4), paser["S"].ToInteger(4, 4));
        }
        int cmd = GTApi.ExtractData(szFile, ref gtData, szImage, sizeImage);
        if(cmd < 0)
            return cmd;

        if(paser["X"].IsExist())
        {
            // An empty X sends the XML to standard output instead of a file.
            if(paser["X"].IsEmpty())
            {
                if(!Utility.StdoutXML(gtData))
                    return -3601;
            }
            else if(!Utility.SaveXML(paser["X"].ToFilePath(), gtData))
                return -3601;
        }

        return 0;
    }

    /// <summary>
    /// PRINTTIME: A must exist and T must be given, but T may be empty or a file path.
    /// </summary>
    private int CheckPrintTime()
    {
        if(!paser.AllowKeys("","A","T"))
            return -4901;
        if(!paser["A"].IsFileExist())
            return -4902;
        if(paser["T"].IsNull())
            return -4903;
        if(!paser["T"].IsEmptyOrFilePath())
            return -4904;
        return 0;
    }
    /// <summary>
    /// Any negative result from GTApi.PrintTime is reported as -4905, not as the original code.
    /// </summary>
    private int ExecutePrintTime()
    {
        string szFile = paser["A"].ToFilePath();
        string szFileID = paser["T"].ToEmptyOrFilePath();
        if(GTApi.PrintTime(szFile, szFileID) < 0)
            return -4905;

        return 0;
    }

    private int CheckMerge()
    {
        if(!paser.AllowKeys("","I","A","W","O"))
            return -4201;
        if(!paser["I"].IsFileExist())
            return -4202;
        if(!paser["A"].IsFileExist())
            return -4203;
        if(paser["W"].IsExist() && !paser["W"].IsInteger())
            return -4205;
        if(paser["O"].IsNullOrEmpty() || !paser["O"].IsFilePath(CmdApi.TargetExt))
            return -4204;

        return 0;
    }
    /// <summary>
    /// Stacks the data and ink files into a temp job, then AddPreview writes the final output O
    /// with a preview. The temp file is deleted even when AddPreview fails.
    /// </summary>
    private int ExecuteMerge()
    {
        string fileData = paser["I"].ToFilePath();
        string fileInk = paser["A"].ToFilePath();
        int wait = paser["W"].ToInteger();
        string fileTemp = Path.GetTempFileName();
        string fileOut = paser["O"].ToFilePath();
        int cmd = GTApi.StackData(fileData, fileInk, wait, fileTemp);
        if(cmd < 0)
            return cmd;

        cmd = AddPreview(fileTemp, fileOut);
        File.Delete(fileTemp);

        return cmd;
    }

    /// <summary>
    /// GATHER: same inputs and output rules as MERGE, plus the boolean M.
    /// </summary>
    private int CheckGather()
    {
        if(!paser.AllowKeys("","I","A","O","M"))
            return -4501;
        if(!paser["I"].IsFileExist())
            return -4502;
        if(!paser["A"].IsFileExist())
            return -4503;
        if(paser["O"].IsNullOrEmpty() ||!paser["O"].IsFilePath(CmdApi.TargetExt))
            return -4504;
        if(!paser["M"].IsBoolean())
            return -4506;

        return 0;
    }
    private int ExecuteGather()
    {
        string fileData = paser["I"].ToFilePath();
        string fileInk = paser["A"].ToFilePath();
        string fileTemp = Path.GetTempFileName();
        string fileOut = paser["O"].ToFilePath();
        bool mixin = paser["M"].ToBoolean();
        int cmd = GTApi.GatherData(fileData, fileInk, fileTemp);
        // With M set, any of these listed GatherData failures falls back to StackData with a wait
        // of 0. Other failures are returned unchanged.
        if(mixin && cmd.BelongTo(new int[] { -3306, -3307, -3308, -3310, -3311, -3313, -3314, -3315 }))
            cmd = GTApi.StackData(fileData, fileInk, 0, fileTemp);
        if(cmd < 0)
            return cmd;

        cmd = AddPreview(fileTemp, fileOut);
        File.Delete(fileTemp);
        return cmd;
    }

    /// <summary>
    /// Renders a 138x163 preview of fileIn, places it over a white or checkerboard background, and
    /// has GTApi write fileIn plus the preview to fileOut.
    /// </summary>
    private int AddPreview(string fileIn, string fileOut)
    {
        string fileTemp = Path.GetTempFileName();
        // Only a unique name is wanted here. The .tmp file that GetTempFileName creates is
        // deleted, and the .png name beside it is used instead.
        string filePreview = Path.ChangeExtension(fileTemp, ".png");
        File.Delete(fileTemp);
        GTDATA gtData = default(GTDATA);
        Size sizeImage = new Size(138, 163);
        int cmd = GTApi.ExtractData(fileIn, ref gtData, filePreview, sizeImage);
        if(cmd < 0)
            return cmd;

        Image image = Image.FromFile(filePreview);
        Bitmap bitmap = new Bitmap(image.Width, image.Height);
        using(Graphics g = Graphics.FromImage(bitmap))
        {
            // Ink 0 or 3 gets a plain white background. Other inks get a grey checkerboard so that
            // transparent areas show.
            if(gtData.byInk == 0 || gtData.byInk == 3)
                g.Clear(Color.White);
            else
            {
                Color foreColor = Color.FromArgb(190, 190, 190);
                Color backColor = Color.FromArgb(240, 240, 240);
                using(System.Drawing.Drawing2D.HatchBrush
                    brush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.LargeCheckerBoard, foreColor, backColor))
                {
                    g.FillRectangle(brush, 0, 0, image.Width, image.Height);
                }
            }
            g.DrawImage(image, 0, 0, image.Width, image.Height);
        }
        // Image.FromFile keeps the file open until the image is disposed, so it must be released
        // before the composite is saved over the same path.
        image.Dispose();
        bitmap.Save(filePreview, ImageFormat.Png);
        bitmap.Dispose();
        cmd = GTApi.AddPreview(fileIn, filePreview, fileOut);
        File.Delete(filePreview);

        return cmd;
    }

    private int CheckSeparate()
    {
        if(!paser.AllowKeys("","I","W","C"))
            return -4401;
        if(!paser["I"].IsFileExist())
            return -4402;
        if(paser["W"].IsNullOrEmpty() || !paser["W"].IsFilePath(CmdApi.TargetExt))
            return -4403;
        if(paser["C"].IsNullOrEmpty() || !paser["C"].IsFilePath(CmdApi.TargetExt))
            return -4404;
        return 0;
    }
    private int ExecuteSeparate()
    {
        string fileIn = paser["I"].ToFilePath();
        string fileWhite = paser["W"].ToFilePath();
        string fileColor = paser["C"].ToFilePath();
        int cmd = GTApi.SeparateData(fileIn, fileWhite, fileColor);
        if(cmd < 0)
            return cmd;
        return 0;
    }

    /// <summary>
    /// Shared check for the control commands. Exactly one of P or N, with a bad P giving -3702 and
    /// an unresolvable N giving -3704.
    /// </summary>
    private int CheckControl()
    {
        if(!paser.AllowKeys("","P","N"))
            return -3701;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -3703;

        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -3702;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -3704;
        }
        return 0;
    }
    /// <summary>
    /// type is the action code from Execute. The two trailing zeros are fixed for every control
    /// command.
    /// </summary>
    private int ExecuteControl(int type)
    {
        return GTApi.ControlPrinter(paser["P"], type, 0, 0);
    }

    /// <summary>
    /// STATUS: resolves P, then requires at least one of S, O or M. Each may be empty or a file
    /// path.
    /// </summary>
    private int CheckStatus()
    {
        if(!paser.AllowKeys("","P","N","S","O","M"))
            return -4301;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -4307;

        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -4302;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -4308;
        }
        if(paser["S"].IsNull() && paser["O"].IsNull() && paser["M"].IsNull())
            return -4303;
        if(paser["S"].IsExist() && !paser["S"].IsEmptyOrFilePath())
            return -4304;
        if(paser["O"].IsExist() && !paser["O"].IsEmptyOrFilePath())
            return -4305;
        if(paser["M"].IsExist() && !paser["M"].IsEmptyOrFilePath())
            return -4306;
        return 0;
    }
    private int ExecuteStatus()
    {
        string szPrinter = paser["P"];
        string statFile = paser["S"].ToEmptyOrFilePath();
        string optFile = paser["O"].ToEmptyOrFilePath();
        string maintFile = paser["M"].ToEmptyOrFilePath();
        return GTApi.GetStatus(szPrinter, statFile, optFile, maintFile);
    }

    /// <summary>
    /// NUMBER: resolves P, then requires at least one of D, S or M. Each may be empty or a file
    /// path.
    /// </summary>
    private int CheckNumber()
    {
        if(!paser.AllowKeys("","P","N","D","S","M"))
            return -4601;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -4607;

        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -4602;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -4608;
        }
        if(paser["D"].IsNull() && paser["S"].IsNull() && paser["M"].IsNull())
            return -4603;
        if(paser["D"].IsExist() && !paser["D"].IsEmptyOrFilePath())
            return -4604;
        if(paser["S"].IsExist() && !paser["S"].IsEmptyOrFilePath())
            return -4605;
        if(paser["M"].IsExist() && !paser["M"].IsEmptyOrFilePath())
            return -4606;
        return 0;
    }
    private int ExecuteNumber()
    {
        string szPrinter = paser["P"];
        string numberFile = paser["D"].ToEmptyOrFilePath();
        string serialFile = paser["S"].ToEmptyOrFilePath();
        string macFile = paser["M"].ToEmptyOrFilePath();
        return GTApi.GetNumber(szPrinter, numberFile, serialFile, macFile);
    }
    
    /// <summary>
    /// Checks for OKBUTTON, CANCELBUTTON and PLATENBUTTON. Printer resolution is as in the other
    /// checks, and K must match a keyword.
    /// </summary>
    private int CheckButton()
    {
        if(!paser.AllowKeys("","P","N","K"))
            return -5001;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -5004;

        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -5002;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -5005;
        }

        // K must equal the string built from this literal by Replace and ToLower. The comparison
        // is exact.
        if("PRINTBUTTON".Replace("PRINT", "GTX6").ToLower() != paser["K"])
            return -5003;

        return 0;
    }
    /// <summary>
    /// Sends action 103 with the button code from Execute (6, 3 or 2). The last argument is
    /// computed by XORing two constants on each call.
    /// </summary>
    private int ExecuteButton(int type)
    {
        string szPrinter = paser["P"];
        int key = 840086684;
        return GTApi.ControlPrinter(szPrinter, 103, type, key ^ 0x5566CCAA);
    }
    
    /// <summary>
    /// PRINTSTART: the same rules as CheckButton, with its own keyword.
    /// </summary>
    private int CheckStart()
    {
        if(!paser.AllowKeys("","P","N","K"))
            return -4501;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -4504;

        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -4502;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -4505;
        }

        if("PRINTSTART".Replace("PRINT", "GTX6").ToLower() != paser["K"])
            return -4503;

        return 0;
    }
    /// <summary>
    /// Sends action 10 with 0 and the same computed key.
    /// </summary>
    private int ExecuteStart()
    {
        string szPrinter = paser["P"];
        int key = 840086684;
        return GTApi.ControlPrinter(szPrinter, 10, 0, key ^ 0x5566CCAA);
    }

    /// <summary>
    /// PLATENHEIGHT: printer resolution, then the keyword K, then H must be one of the listed
    /// tokens.
    /// </summary>
    private int CheckHeight()
    {
        if(!paser.AllowKeys("","P","N","H","K"))
            return -4701;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -4704;
        
        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -4702;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -4705;
        }

        if("PLATENHEIGHT".Replace("PLATEN", "GTX6").ToLower() != paser["K"])
            return -4703;

        string[] hs = { "A", "B", "C", "D", "E", "F", "G", "H",
            "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" };
        // Array.IndexOf compares strings exactly, so a lower-case letter such as "a" is rejected.
        if(Array.IndexOf(hs, paser["H"]) < 0)
            return -4706;

        return 0;
    }
    /// <summary>
    /// The token's position in the list is sent as the height value with action 101. For example,
    /// "C" gives 2, "1" gives 8 and "0" gives 17. This array must stay identical to the one in
    /// CheckHeight.
    /// </summary>
    private int ExecuteHeight()
    {
        string[] hs = { "A", "B", "C", "D", "E", "F", "G", "H",
            "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" };
        string szPrinter = paser["P"];
        int height = Array.IndexOf(hs, paser["H"]);
        int key = 840086684;
        return GTApi.ControlPrinter(szPrinter, 101, height, key ^ 0x5566CCAA);
    }

    /// <summary>
    /// Shared by CONNECTPLATEN and DISCONNECTPLATEN. Both take the keyword built from the connect
    /// literal.
    /// </summary>
    private int CheckPlaten()
    {
        if(!paser.AllowKeys("","P","N","K"))
            return -4801;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -4804;

        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -4802;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -4805;
        }

        if("CONNECTPLATEN".Replace("CONNECT", "GTX6").ToLower() != paser["K"])
            return -4803;

        return 0;
    }
    /// <summary>
    /// Sends action 102, with type 0 to connect and 1 to disconnect.
    /// </summary>
    private int ExecutePlaten(int type)
    {
        string szPrinter = paser["P"];
        int key = 840086684;
        return GTApi.ControlPrinter(szPrinter, 102, type, key ^ 0x5566CCAA);
    }

    /// <summary>
    /// GETLOG: printer resolution as above. L must be a file path, which need not exist yet.
    /// </summary>
    private int CheckGetLog()
    {
        if(!paser.AllowKeys("","P","N","L"))
            return -3901;
        if(paser["P"].IsExist() ^ paser["N"].IsExist())
        {}
        else
            return -3904;

        if(paser["P"].IsExist()
            && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
            return -3902;
        if(paser["N"].IsExist())
        {
            if(paser["N"].IsIPAddress())
                paser["P"] = paser["N"];
            else if(paser["N"].IsHostName())
                paser["P"] = paser["N"].ToIPAddress();
            else
                return -3905;
        }
        if(!paser["L"].IsFilePath())
            return -3903;
        return 0;
    }
    private int ExecuteGetLog()
    {
        string szPrinter = paser["P"];
        string logFile = paser["L"].ToFilePath();
        return GTApi.GetLog(szPrinter, logFile);
    }

    /// <summary>
    /// PICKLOG: L must be an existing log file, and at least one of the outputs P, O or M must be
    /// given. S and E are optional start and end times.
    /// </summary>
    private int CheckPickLog()
    {
        if(!paser.AllowKeys("","L","P","O","M","S","E"))
            return -4101;
        if(!paser["L"].IsFileExist())
            return -4102;
        if(paser["P"].IsNull() && paser["O"].IsNull() && paser["M"].IsNull())
            return -4103;
        if(paser["P"].IsExist() && !paser["P"].IsFilePath())
            return -4104;
        if(paser["O"].IsExist() && !paser["O"].IsFilePath())
            return -4105;
        if(paser["M"].IsExist() && !paser["M"].IsFilePath())
            return -4106;
        if(paser["S"].IsExist() && !paser["S"].IsTime())
            return -4107;
        if(paser["E"].IsExist() && !paser["E"].IsTime())
            return -4108;
        return 0;
    }
    /// <summary>
    /// Converts S and E with ToGTTime and passes them with the output paths to PickLog, which
    /// filters the log.
    /// </summary>
    private int ExecutePickLog()
    {
        string fileLog = paser["L"].ToFilePath();
        string printFile = paser["P"].ToFilePath();
        string operFile = paser["O"].ToFilePath();
        string maintFile = paser["M"].ToFilePath();
        long start = paser["S"].ToGTTime();
        long end = paser["E"].ToGTTime();
        return GTApi.PickLog(fileLog, printFile, operFile, maintFile, start, end);
    }

}
