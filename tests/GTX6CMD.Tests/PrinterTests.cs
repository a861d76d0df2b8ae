/*
 * Jobs that talk to a printer, through Command and the stand-in library's printer folders: PRINT to
 * a printer, SEND, the controls, STATUS, NUMBER, GETLOG, PICKLOG, the buttons and the platen.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

public class PrinterTests
{
    private static readonly string KeyButton = "PRINTBUTTON".Replace("PRINT", "GTX6").ToLower();
    private static readonly string KeyStart = "PRINTSTART".Replace("PRINT", "GTX6").ToLower();
    private static readonly string KeyHeight = "PLATENHEIGHT".Replace("PLATEN", "GTX6").ToLower();
    private static readonly string KeyPlaten = "CONNECTPLATEN".Replace("CONNECT", "GTX6").ToLower();

    private static string[] Queue(string printer)
    {
        string szQueue = Path.Combine(printer, "queue");
        return Directory.Exists(szQueue) ? Directory.GetFiles(szQueue).OrderBy(f => f).ToArray() : new string[0];
    }

    private static string Log(string printer)
    {
        return File.ReadAllText(Path.Combine(printer, "log"));
    }

    /// <summary>STATUS of the printer: status, platen and maintenance lines together.</summary>
    private static string Status(Workspace ws, string name)
    {
        Assert.Equal(0, Workspace.Run("STATUS", "/P:" + name, "/S:" + ws.File("s.txt"), "/O:" + ws.File("o.txt"), "/M:" + ws.File("m.txt")));
        return File.ReadAllText(ws.File("s.txt")) + File.ReadAllText(ws.File("o.txt")) + File.ReadAllText(ws.File("m.txt"));
    }

    /// <summary>A job file made by PRINT /A, for SEND.</summary>
    private static string Job(Workspace ws)
    {
        return ws.Print("job.arx6", "<byInk>2</byInk>", ws.Picture("job.png", 8, 8, (x, y) => Color.Red), "/R:1000");
    }

    [Fact]
    public void PrintQueuesOnThePrinterNamedOrAddressed()
    {
        using(Workspace ws = new Workspace())
        {
            string szPrinter = ws.Printer("gt1");
            string szLocal = ws.Printer("127.0.0.1");
            string szX = ws.Settings("s.xml", "<byInk>2</byInk>");
            string szI = ws.Picture("pic.png", 8, 8, (x, y) => Color.Red);
            Assert.Equal(0, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/P:gt1"));
            Assert.Single(Queue(szPrinter));
            Assert.Contains("\tprint\treceived pic.png", Log(szPrinter));

            Assert.Equal(0, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/N:127.0.0.1"));
            Assert.Equal(0, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/N:localhost"));
            Assert.Equal(2, Queue(szLocal).Length);

            Assert.Equal(-3105, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/P:gt2"));
        }
    }

    [Theory]
    [InlineData("/REVERSAL", "<bPause>true</bPause>")]
    [InlineData("/POLY", "<bPause>true</bPause><byHighlight>7</byHighlight>")]
    [InlineData("/MMB", "")]
    public void PrintVariantsSendTheJobByName(string flag, string settings)
    {
        using(Workspace ws = new Workspace())
        {
            string szPrinter = ws.Printer("gt1");
            string szX = ws.Settings("s.xml", "<byInk>2</byInk>" + settings);
            string szI = ws.Picture("pic.png", 8, 8, (x, y) => Color.Red);
            Assert.Equal(0, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/P:gt1", flag));
            Assert.Single(Queue(szPrinter));
            Assert.Contains("\tprint\treceived pic.png", Log(szPrinter));

            // A refused send is the command's result.
            Assert.Equal(0, Workspace.Run("PRINTDISABLE", "/P:gt1"));
            Assert.Equal(-1201, Workspace.Run("PRINT", "/X:" + szX, "/I:" + szI, "/R:1000", "/P:gt1", flag));
            Assert.Single(Queue(szPrinter));
        }
    }

    [Fact]
    public void SendQueuesAndKeepsWhatDFalseKeeps()
    {
        using(Workspace ws = new Workspace())
        {
            string szPrinter = ws.Printer("gt1");
            string szJob = Job(ws);
            Assert.Equal(0, Workspace.Run("SEND", "/P:gt1", "/A:" + szJob, "/D:FALSE"));
            Assert.Equal(0, Workspace.Run("SEND", "/P:gt1", "/A:" + szJob, "/D:TRUE"));
            Assert.Equal(0, Workspace.Run("SEND", "/P:gt1", "/A:" + szJob));
            Assert.Equal(3, Queue(szPrinter).Length);

            // The kept job is printed and stays first in the queue.
            Assert.Equal(0, Workspace.Run("PRINTSTART", "/P:gt1", "/K:" + KeyStart));
            Assert.Equal(0, Workspace.Run("PRINTSTART", "/P:gt1", "/K:" + KeyStart));
            Assert.Equal(3, Queue(szPrinter).Length);
            Assert.Equal(2, Log(szPrinter).Split('\n').Count(l => l.Contains("\tprint\tprinted job.png ")));

            Assert.Equal(0, Workspace.Run("PRINTDISABLE", "/P:gt1"));
            Assert.Equal(-1201, Workspace.Run("SEND", "/P:gt1", "/A:" + szJob));
        }
    }

    [Theory]
    [InlineData("CIRCULATION", "circulation=1\n")]
    [InlineData("AUTOCLEANING", "cleaning=1\n")]
    [InlineData("FLUSH", "flush=1\n")]
    [InlineData("PRINTDISABLE", "printing=disabled\n")]
    [InlineData("PRINTDISABLE PRINTENABLE", "printing=enabled\n")]
    [InlineData("MENULOCK", "menu=locked\n")]
    [InlineData("MENULOCK MENUUNLOCK", "menu=unlocked\n")]
    public void ControlsChangeTheStatus(string commands, string line)
    {
        using(Workspace ws = new Workspace())
        {
            ws.Printer("gt1");
            foreach(string szCommand in commands.Split(' '))
                Assert.Equal(0, Workspace.Run(szCommand, "/P:gt1"));
            Assert.Contains(line, Status(ws, "gt1"));
            Assert.Equal(-3702, Workspace.Run(commands.Split(' ')[0], "/P:gt2"));
        }
    }

    [Fact]
    public void NumberGivesTheIdentity()
    {
        using(Workspace ws = new Workspace())
        {
            ws.Printer("gt1");
            Assert.Equal(0, Workspace.Run("NUMBER", "/P:gt1", "/D:" + ws.File("d.txt"), "/S:" + ws.File("s.txt"), "/M:" + ws.File("m.txt")));
            Assert.Equal("2.10\n", File.ReadAllText(ws.File("d.txt")));
            Assert.Equal("S123\n", File.ReadAllText(ws.File("s.txt")));
            Assert.Equal("00:80:92:00:00:01\n", File.ReadAllText(ws.File("m.txt")));
        }
    }

    [Fact]
    public void GetLogCopiesThePrintersLog()
    {
        using(Workspace ws = new Workspace())
        {
            string szPrinter = ws.Printer("gt1");
            Assert.Equal(0, Workspace.Run("FLUSH", "/P:gt1"));
            Assert.Equal(0, Workspace.Run("GETLOG", "/P:gt1", "/L:" + ws.File("log.txt")));
            Assert.Equal(Log(szPrinter), File.ReadAllText(ws.File("log.txt")));
            Assert.Contains("\tmaintenance\tflush", Log(szPrinter));
        }
    }

    [Fact]
    public void PickLogSortsLinesAndLeavesOutThoseOutsideTheBounds()
    {
        using(Workspace ws = new Workspace())
        {
            Func<string, long> seconds = t => new DateTimeOffset(DateTime.ParseExact(t, "yyyyMMddHHmmss", null)).ToUnixTimeSeconds();
            File.WriteAllText(ws.File("log.txt"),
                seconds("20260101090000") + "\tprint\tearly\n" +
                seconds("20260101100000") + "\tprint\tinside\n" +
                seconds("20260101100001") + "\toperation\tmenu locked\n" +
                seconds("20260101110000") + "\tmaintenance\tflush\n" +
                seconds("20260101110001") + "\tprint\tlate\n");
            Assert.Equal(0, Workspace.Run("PICKLOG", "/L:" + ws.File("log.txt"), "/P:" + ws.File("p.txt"),
                "/O:" + ws.File("o.txt"), "/M:" + ws.File("m.txt"), "/S:20260101100000", "/E:20260101110000"));
            Assert.Equal(seconds("20260101100000") + "\tprint\tinside\n", File.ReadAllText(ws.File("p.txt")));
            Assert.Equal(seconds("20260101100001") + "\toperation\tmenu locked\n", File.ReadAllText(ws.File("o.txt")));
            Assert.Equal(seconds("20260101110000") + "\tmaintenance\tflush\n", File.ReadAllText(ws.File("m.txt")));
        }
    }

    [Fact]
    public void ButtonsPrintCancelAndMoveTheTray()
    {
        using(Workspace ws = new Workspace())
        {
            string szPrinter = ws.Printer("gt1");
            string szJob = Job(ws);
            Assert.Equal(-1202, Workspace.Run("PRINTSTART", "/P:gt1", "/K:" + KeyStart));
            Assert.Equal(0, Workspace.Run("SEND", "/P:gt1", "/A:" + szJob));
            Assert.Equal(0, Workspace.Run("SEND", "/P:gt1", "/A:" + szJob));

            Assert.Equal(0, Workspace.Run("OKBUTTON", "/P:gt1", "/K:" + KeyButton));
            Assert.Contains("\tprint\tprinted job.png ", Log(szPrinter));
            Assert.Single(Queue(szPrinter));
            Assert.Equal(0, Workspace.Run("CANCELBUTTON", "/P:gt1", "/K:" + KeyButton));
            Assert.Empty(Queue(szPrinter));

            Assert.Equal(0, Workspace.Run("PLATENBUTTON", "/P:gt1", "/K:" + KeyButton));
            Assert.Contains("tray=out\n", Status(ws, "gt1"));
            Assert.Equal(-5003, Workspace.Run("OKBUTTON", "/P:gt1", "/K:" + KeyStart));
        }
    }

    [Fact]
    public void PlatenHeightAndConnection()
    {
        using(Workspace ws = new Workspace())
        {
            ws.Printer("gt1");
            Assert.Equal(0, Workspace.Run("PLATENHEIGHT", "/P:gt1", "/K:" + KeyHeight, "/H:C"));
            Assert.Equal(0, Workspace.Run("DISCONNECTPLATEN", "/P:gt1", "/K:" + KeyPlaten));
            Assert.Contains("height=2\nplaten=disconnected\n", Status(ws, "gt1"));
            Assert.Equal(0, Workspace.Run("CONNECTPLATEN", "/P:gt1", "/K:" + KeyPlaten));
            Assert.Contains("platen=connected\n", Status(ws, "gt1"));

            Assert.Equal(-4706, Workspace.Run("PLATENHEIGHT", "/P:gt1", "/K:" + KeyHeight, "/H:I"));
        }
    }
}
