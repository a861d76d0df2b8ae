/*
 * The command-line rules that Command.Check rests on, each case asserting the exact code; and the
 * settings defaults that Utility.LoadXML fills in.
 */
using System.Drawing;
using Xunit;

public class CommandLineTests
{
    /// <summary>{X} is a settings file, {I} a PNG, {D} the folder; {none} does not exist, {long} is a host name
    /// too long to look up.</summary>
    private static int RunWith(string line)
    {
        using(Workspace ws = new Workspace())
        {
            string szX = ws.Settings("s.xml", "<byInk>0</byInk>");
            string szI = ws.Picture("p.png", 2, 2, (x, y) => Color.Red);
            string[] args = line.Replace("{X}", szX).Replace("{I}", szI)
                .Replace("{none}", ws.File("none.arx6")).Replace("{D}", ws.Dir)
                .Replace("{long}", new string('x', 300)).Split(' ');
            return Workspace.Run(args);
        }
    }

    [Theory]
    [InlineData("", 0)]
    [InlineData("PRINT PRINT", -3001)]
    [InlineData("STATUS /P:a /p:b", -3001)]
    [InlineData("STATUS /:x", -3001)]
    [InlineData("/P:a", -3001)]
    [InlineData("NOSUCH", -3002)]
    [InlineData("EXTRACT /A:{X} /X /Q:1", -3501)]
    [InlineData("STATUS /P:x /L", -4301)]
    public void ParseAndCommandWord(string line, int nExpected)
    {
        Assert.Equal(nExpected, line == "" ? Workspace.Run() : RunWith(line));
    }

    [Theory]
    [InlineData("PRINT /X:{none} /I:{I} /A:{D}/o.arx6 /R:1000", -3102)]
    [InlineData("PRINT /X:{X} /I:{X} /A:{D}/o.arx6 /R:1000", -3103)]
    [InlineData("PRINT /X:{X} /I:{I} /P:a /N:127.0.0.1 /R:1000", -3104)]
    [InlineData("PRINT /X:{X} /I:{I} /R:1000", -3104)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/no/o.arx6 /R:1000", -3106)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:1000 /L:1,2 /O:1,2", -3116)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:1000 /L:1234", -3107)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:1000 /O:1,x", -3117)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:1000 /S:01000100", -3108)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6", -3108)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /S:0100010", -3109)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:100", -3110)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:1000 /W:YES", -3111)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:1000 /D:ten", -3112)]
    [InlineData("PRINT /X:{X} /I:{I} /A:{D}/o.arx6 /R:1000 /MMB /POLY:1", -3115)]
    [InlineData("PRINT /X:{X} /I:{I} /N:{long} /R:1000", -3118)]
    public void PrintChecks(string line, int nExpected)
    {
        Assert.Equal(nExpected, RunWith(line));
    }

    [Theory]
    [InlineData("EXTRACT /A:{none} /X", -3502)]
    [InlineData("EXTRACT /A:{X}", -3503)]
    [InlineData("EXTRACT /A:{X} /X:{D}", -3504)]
    [InlineData("EXTRACT /A:{X} /I:{D}/p.bmp", -3505)]
    [InlineData("EXTRACT /A:{X} /I:{D}/p.png /S:100", -3506)]
    [InlineData("SEND /P:a /N:127.0.0.1 /A:{X}", -3305)]
    [InlineData("SEND /N:127.0.0.1 /A:{none}", -3303)]
    [InlineData("SEND /N:127.0.0.1 /A:{X} /D:2", -3304)]
    [InlineData("PICKLOG /L:{none} /P:{D}/p.txt", -4102)]
    [InlineData("PICKLOG /L:{X}", -4103)]
    [InlineData("PICKLOG /L:{X} /P:{D}/p.txt /S:2026010112000", -4107)]
    [InlineData("PICKLOG /L:{X} /P:{D}/p.txt /E:20261301120000", -4108)]
    public void ExtractSendAndPickLogChecks(string line, int nExpected)
    {
        Assert.Equal(nExpected, RunWith(line));
    }

    [Fact]
    public void SettingsWithoutWInkVerLoadWithOne()
    {
        using(Workspace ws = new Workspace())
        {
            GTOPTION Option = new GTOPTION(0);
            Assert.True(Utility.LoadXML(ws.Settings("a.xml", "<byInk>2</byInk>"), ref Option));
            Assert.Equal(1, Option.byWInkVer);
            Assert.Equal(2, Option.byInk);

            Assert.True(Utility.LoadXML(ws.Settings("b.xml", "<byWInkVer>0</byWInkVer>"), ref Option));
            Assert.Equal(0, Option.byWInkVer);
        }
    }
}
