/*
 * A temporary folder for one test: settings files, pictures, printer folders (GTAPI_PRINTERS points
 * at its printers/ folder for the stand-in library), and commands run as Program runs them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Workspace : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "gtx6-" + Guid.NewGuid().ToString("N"));

    public Workspace()
    {
        Directory.CreateDirectory(Path.Combine(Dir, "printers"));
        Environment.SetEnvironmentVariable("GTAPI_PRINTERS", Path.Combine(Dir, "printers"));
    }

    public void Dispose()
    {
        Directory.Delete(Dir, true);
    }

    public string File(string name)
    {
        return Path.Combine(Dir, name);
    }

    public static int Run(params string[] args)
    {
        return new Command().Run(args);
    }

    /// <summary>A settings file holding the given GTOPTION elements.</summary>
    public string Settings(string name, string elements)
    {
        System.IO.File.WriteAllText(File(name), "<?xml version=\"1.0\" encoding=\"utf-8\"?><GTOPTION>" + elements + "</GTOPTION>");
        return File(name);
    }

    /// <summary>A PNG of w x h pixels painted by paint; read back at 96 dpi.</summary>
    public string Picture(string name, int w, int h, Func<int, int, Color> paint)
    {
        using(Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb))
        {
            for(int y = 0; y < h; y++)
                for(int x = 0; x < w; x++)
                    bitmap.SetPixel(x, y, paint(x, y));
            bitmap.Save(File(name), ImageFormat.Png);
        }
        return File(name);
    }

    /// <summary>A printer folder with its identity.</summary>
    public string Printer(string name)
    {
        string szDir = Path.Combine(Dir, "printers", name);
        Directory.CreateDirectory(szDir);
        System.IO.File.WriteAllText(Path.Combine(szDir, "identity"), "version=2.10\nserial=S123\nmac=00:80:92:00:00:01\n");
        return szDir;
    }

    /// <summary>Runs PRINT of a picture to a job file, which it returns.</summary>
    public string Print(string name, string settings, string picture, params string[] keys)
    {
        string[] args = { "PRINT", "/X:" + Settings(name + ".xml", settings), "/I:" + picture, "/A:" + File(name) };
        Assert.Equal(0, Run(args.Concat(keys).ToArray()));
        return File(name);
    }

    /// <summary>The settings of a job file, read by the EXTRACT command.</summary>
    public GTDATA Extract(string arp)
    {
        Assert.Equal(0, Run("EXTRACT", "/A:" + arp, "/X:" + File("extract.xml")));
        return Utility.LoadXML(File("extract.xml"), new GTDATA(0));
    }

    /// <summary>The job's preview at raster size (one pixel each 1/30 inch), from EXTRACT /I.</summary>
    public Bitmap Preview(string arp)
    {
        string szPng = File(Guid.NewGuid().ToString("N") + ".png");
        Assert.Equal(0, Run("EXTRACT", "/A:" + arp, "/I:" + szPng));
        return new Bitmap(szPng);
    }
}
