/*
 * Jobs that make or read job files, through Command and the stand-in library: PRINT to files,
 * EXTRACT, PRINTTIME, MERGE, GATHER and SEPARATE, checked by what the files hold. Settings use the
 * 10 x 12 inch platen (code 3): previews are 300 x 360 pixels, one pixel each 1/30 inch.
 */
using System.Drawing;
using System.IO;
using Xunit;

public class JobFileTests
{
    private const string Both = "<byPlatenSize>3</byPlatenSize><byInk>2</byInk><byHighlight>5</byHighlight>";

    /// <summary>A 1 inch picture (at /R:1000): red on its left half, white on its right.</summary>
    private static string HalfRed(Workspace ws)
    {
        return ws.Picture("half.png", 96, 96, (x, y) => x < 48 ? Color.Red : Color.White);
    }

    /// <summary>The smallest rectangle that holds the preview's inked (opaque) pixels.</summary>
    private static Rectangle InkBounds(Bitmap preview)
    {
        Rectangle rect = Rectangle.Empty;
        for(int y = 0; y < preview.Height; y++)
            for(int x = 0; x < preview.Width; x++)
                if(preview.GetPixel(x, y).A != 0)
                    rect = rect.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(rect, new Rectangle(x, y, 1, 1));
        return rect;
    }

    /// <summary>Bounds equal but for the one-pixel blur that drawing leaves at a picture's edges.</summary>
    private static void AssertNear(Rectangle expected, Rectangle actual)
    {
        Assert.InRange(actual.Left, expected.Left - 1, expected.Left + 1);
        Assert.InRange(actual.Top, expected.Top - 1, expected.Top + 1);
        Assert.InRange(actual.Right, expected.Right - 1, expected.Right + 1);
        Assert.InRange(actual.Bottom, expected.Bottom - 1, expected.Bottom + 1);
    }

    [Fact]
    public void PrintKeepsSettingsAndInksWhereThePictureHasColour()
    {
        using(Workspace ws = new Workspace())
        {
            string szJob = ws.Print("a.arx6", Both, HalfRed(ws), "/R:1000");
            GTDATA data = ws.Extract(szJob);
            Assert.Equal("half.png", data.szJobName);
            Assert.Equal("10x12", data.szPlatenSize);
            Assert.Equal(2, data.byInk);
            Assert.Equal(5, data.byHighlight);
            Assert.Equal(data.uiInkColor, data.uiInkWhite);

            // Centred at the top: columns 135 to 164, red only on the left half.
            Bitmap preview = ws.Preview(szJob);
            AssertNear(new Rectangle(135, 0, 15, 30), InkBounds(preview));
            Assert.Equal(Color.Red.ToArgb(), preview.GetPixel(140, 10).ToArgb());
            Assert.Equal(0, preview.GetPixel(158, 10).A);
        }
    }

    [Fact]
    public void TransparentPartsGetNoInk()
    {
        using(Workspace ws = new Workspace())
        {
            string szPicture = ws.Picture("t.png", 96, 96, (x, y) => y < 48 ? Color.Blue : Color.FromArgb(0, 0, 0, 0));
            Bitmap preview = ws.Preview(ws.Print("t.arx6", Both, szPicture, "/R:1000"));
            Assert.Equal(Color.Blue.ToArgb(), preview.GetPixel(150, 8).ToArgb());
            Assert.Equal(0, preview.GetPixel(150, 22).A);
        }
    }

    [Theory]
    [InlineData("/S:05080254 /L:02540508", 30, 60, 60, 30)]
    [InlineData("/R:1000 /O:254,254", 165, 30, 30, 30)]
    [InlineData("/S:05080254 /D:90", 135, 0, 30, 60)]
    public void SizeAndPlacement(string keys, int x, int y, int w, int h)
    {
        using(Workspace ws = new Workspace())
        {
            string szPicture = ws.Picture("r.png", 96, 96, (px, py) => Color.Green);
            AssertNear(new Rectangle(x, y, w, h), InkBounds(ws.Preview(ws.Print("p.arx6", Both, szPicture, keys.Split(' ')))));
        }
    }

    [Fact]
    public void WhiteFlagInksWhitePixels()
    {
        using(Workspace ws = new Workspace())
        {
            string szPicture = ws.Picture("w.png", 96, 96, (x, y) => Color.White);
            Assert.Equal(0, ws.Extract(ws.Print("a.arx6", Both, szPicture, "/R:1000")).uiInkColor);
            Assert.InRange(ws.Extract(ws.Print("b.arx6", Both, szPicture, "/R:1000", "/W")).uiInkColor, 900, 961);
        }
    }

    [Fact]
    public void PrintToWhiteAndColourFiles()
    {
        using(Workspace ws = new Workspace())
        {
            string szX = ws.Settings("s.xml", Both);
            string szI = HalfRed(ws);
            Assert.Equal(0, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/AW:" + ws.File("w.arx6"), "/AC:" + ws.File("c.arx6")));
            GTDATA white = ws.Extract(ws.File("w.arx6"));
            GTDATA colour = ws.Extract(ws.File("c.arx6"));
            Assert.True(white.byInk == 1 && white.uiInkColor == 0 && white.uiInkWhite > 0);
            Assert.True(colour.byInk == 0 && colour.uiInkWhite == 0 && colour.uiInkColor == white.uiInkWhite);

            Assert.Equal(0, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/A:" + ws.File("a.arx6"), "/AC:" + ws.File("c2.arx6")));
            Assert.Equal(2, ws.Extract(ws.File("a.arx6")).byInk);
            Assert.Equal(0, ws.Extract(ws.File("c2.arx6")).byInk);
        }
    }

    [Fact]
    public void ReversalMirrorsThePictureAndNeedsPause()
    {
        using(Workspace ws = new Workspace())
        {
            string szJob = ws.Print("r.arx6", Both + "<bPause>true</bPause><byDoublePrint>2</byDoublePrint>", HalfRed(ws), "/R:1000", "/REVERSAL");
            AssertNear(new Rectangle(150, 0, 15, 30), InkBounds(ws.Preview(szJob)));
            Assert.Equal(2, ws.Extract(szJob).byDoublePrint);

            string szX = ws.Settings("n.xml", Both);
            Assert.Equal(-1119, Workspace.Run("PRINT", "/X:" + szX, "/I:" + HalfRed(ws), "/R:1000", "/A:" + ws.File("n.arx6"), "/REVERSAL"));
        }
    }

    [Fact]
    public void PolyKeepsItsHighlightAndRefusesAnEvenOne()
    {
        using(Workspace ws = new Workspace())
        {
            string szJob = ws.Print("p.arx6", "<byInk>1</byInk><byHighlight>9</byHighlight>", HalfRed(ws), "/R:1000", "/POLY");
            Assert.Equal(9, ws.Extract(szJob).byHighlight);

            string szX = ws.Settings("e.xml", "<byInk>1</byInk><byHighlight>6</byHighlight>");
            Assert.Equal(-1108, Workspace.Run("PRINT", "/X:" + szX, "/I:" + HalfRed(ws), "/R:1000", "/A:" + ws.File("e.arx6"), "/POLY"));
        }
    }

    [Fact]
    public void MmbAddsAWhitePassAndNeedsBothInks()
    {
        using(Workspace ws = new Workspace())
        {
            string szJob = ws.Print("m.arx6", "<byInk>2</byInk><byHighlight>7</byHighlight><byChoke>3</byChoke>", HalfRed(ws), "/R:1000", "/MMB");
            GTDATA data = ws.Extract(szJob);
            Assert.Equal(2 * data.uiInkColor, data.uiInkWhite);
            Assert.Equal(7, data.byHighlight);

            string szX = ws.Settings("c.xml", "<byInk>0</byInk>");
            Assert.Equal(-1106, Workspace.Run("PRINT", "/X:" + szX, "/I:" + HalfRed(ws), "/R:1000", "/A:" + ws.File("c.arx6"), "/MMB"));
        }
    }

    [Fact]
    public void ExtractPreviewFitsTheSizeLimit()
    {
        using(Workspace ws = new Workspace())
        {
            string szJob = ws.Print("a.arx6", Both, HalfRed(ws), "/R:1000");
            Assert.Equal(0, Workspace.Run("EXTRACT", "/A:" + szJob, "/I:" + ws.File("p.png"), "/S:01000100"));
            using(Bitmap preview = new Bitmap(ws.File("p.png")))
                Assert.Equal(new Size(83, 100), preview.Size);
        }
    }

    [Fact]
    public void PrintTimeWritesTheJobsSeconds()
    {
        using(Workspace ws = new Workspace())
        {
            string szJob = ws.Print("a.arx6", Both, HalfRed(ws), "/R:1000");
            Assert.Equal(0, Workspace.Run("PRINTTIME", "/A:" + szJob, "/T:" + ws.File("t.txt")));
            Assert.Equal(ws.Extract(szJob).uiTime.ToString(), File.ReadAllText(ws.File("t.txt")).Trim());
        }
    }

    [Fact]
    public void MergeStacksAndAddsTheWait()
    {
        using(Workspace ws = new Workspace())
        {
            string szA = ws.Print("a.arx6", Both, HalfRed(ws), "/R:1000");
            string szB = ws.Print("b.arx6", "<byPlatenSize>3</byPlatenSize>", HalfRed(ws), "/R:1000", "/L:0,2540");
            Assert.Equal(0, Workspace.Run("MERGE", "/I:" + szA, "/A:" + szB, "/W:100", "/O:" + ws.File("m.arx6")));
            GTDATA data = ws.Extract(ws.File("m.arx6"));
            Assert.Equal(ws.Extract(szA).uiTime + ws.Extract(szB).uiTime - 30 + 100, data.uiTime);
            Assert.Equal(2, data.byInk);
            Assert.Equal(5, data.byHighlight);
        }
    }

    [Fact]
    public void GatherOverlaysOrStacksWithM()
    {
        using(Workspace ws = new Workspace())
        {
            string szColour = "<byPlatenSize>3</byPlatenSize>";
            string szA = ws.Print("a.arx6", szColour, HalfRed(ws), "/R:1000", "/L:0,0");
            string szB = ws.Print("b.arx6", szColour, HalfRed(ws), "/R:1000", "/L:1270,0");
            string szOut = "/O:" + ws.File("g.arx6");
            Assert.Equal(0, Workspace.Run("GATHER", "/I:" + szA, "/A:" + szB, szOut));
            GTDATA data = ws.Extract(ws.File("g.arx6"));
            GTDATA dataA = ws.Extract(szA);
            Assert.Equal(dataA.uiTime, data.uiTime);
            Assert.Equal(dataA.uiInkColor + ws.Extract(szB).uiInkColor, data.uiInkColor);

            string szC = ws.Print("c.arx6", szColour + "<byHighlight>7</byHighlight>", HalfRed(ws), "/R:1000");
            Assert.Equal(-3307, Workspace.Run("GATHER", "/I:" + szA, "/A:" + szC, szOut));
            Assert.Equal(0, Workspace.Run("GATHER", "/I:" + szA, "/A:" + szC, szOut, "/M:TRUE"));
            Assert.Equal(dataA.uiTime + ws.Extract(szC).uiTime - 30, ws.Extract(ws.File("g.arx6")).uiTime);

            // Jobs of other platen sizes can neither gather nor stack.
            string szD = ws.Print("d.arx6", "<byPlatenSize>0</byPlatenSize>", HalfRed(ws), "/R:1000");
            Assert.Equal(-3306, Workspace.Run("GATHER", "/I:" + szA, "/A:" + szD, szOut));
            Assert.Equal(-3306, Workspace.Run("GATHER", "/I:" + szA, "/A:" + szD, szOut, "/M"));
        }
    }

    [Fact]
    public void SeparateSplitsWhiteAndColour()
    {
        using(Workspace ws = new Workspace())
        {
            string szJob = ws.Print("a.arx6", Both, HalfRed(ws), "/R:1000");
            Assert.Equal(0, Workspace.Run("SEPARATE", "/I:" + szJob, "/W:" + ws.File("w.arx6"), "/C:" + ws.File("c.arx6")));
            GTDATA white = ws.Extract(ws.File("w.arx6"));
            GTDATA colour = ws.Extract(ws.File("c.arx6"));
            GTDATA data = ws.Extract(szJob);
            Assert.True(white.byInk == 1 && white.uiInkColor == 0 && white.uiInkWhite == data.uiInkWhite);
            Assert.True(colour.byInk == 0 && colour.uiInkWhite == 0 && colour.uiInkColor == data.uiInkColor);
        }
    }
}
