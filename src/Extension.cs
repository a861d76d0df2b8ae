/*
 * Extension methods that Command's checks and print layout use: tests and conversions of
 * command-line values (all null-safe), rotated rectangles, and membership in a list of values.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// コマンドライン引数の文字列を判定・変換する拡張メソッド
/// </summary>
internal static class StringExtension
{
    public static bool IsNull(this string str)
    {
        return str == null;
    }
    public static bool IsEmpty(this string str)
    {
        return str == "";
    }
    public static bool IsNullOrEmpty(this string str)
    {
        return string.IsNullOrEmpty(str);
    }
    public static bool IsExist(this string str)
    {
        return str != null;
    }

    /// <summary>
    /// null, "", TRUE, FALSE, 1, 0 (大文字小文字を問わない)
    /// </summary>
    public static bool IsBoolean(this string str)
    {
        return str == null || new[] { "", "TRUE", "FALSE", "1", "0" }.Contains(str.ToUpper());
    }
    public static bool ToBoolean(this string str)
    {
        return str != null && new[] { "", "TRUE", "1" }.Contains(str.ToUpper());
    }

    public static bool IsInteger(this string str)
    {
        int nValue;
        return int.TryParse(str, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nValue);
    }
    /// <summary>
    /// ちょうど nDigits 桁の数字
    /// </summary>
    public static bool IsInteger(this string str, int nDigits)
    {
        return str != null && str.Length == nDigits && str.All(c => c >= '0' && c <= '9');
    }
    public static int ToInteger(this string str)
    {
        return str == null ? 0 : int.Parse(str, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
    }
    public static int ToInteger(this string str, int nStart, int nLength)
    {
        return int.Parse(str.Substring(nStart, nLength), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "X,Y" の整数の組
    /// </summary>
    public static bool IsPoint(this string str)
    {
        return str.ToPoint().HasValue;
    }
    public static Point? ToPoint(this string str)
    {
        string[] parts = str == null ? new string[0] : str.Split(',');
        if(parts.Length != 2 || !parts[0].IsInteger() || !parts[1].IsInteger())
            return null;
        return new Point(parts[0].ToInteger(), parts[1].ToInteger());
    }

    private static bool HasExtension(string str, string[] exts)
    {
        return exts.Length == 0
            || exts.Any(e => string.Equals(Path.GetExtension(str), e, StringComparison.OrdinalIgnoreCase));
    }
    public static bool IsFileExist(this string str, params string[] exts)
    {
        return File.Exists(str) && HasExtension(str, exts);
    }
    /// <summary>
    /// フォルダが存在し, それ自体はフォルダでないファイルパス
    /// </summary>
    public static bool IsFilePath(this string str, params string[] exts)
    {
        try
        {
            string szFull = Path.GetFullPath(str);
            return Directory.Exists(Path.GetDirectoryName(szFull))
                && !Directory.Exists(szFull) && HasExtension(szFull, exts);
        }
        catch
        {
            return false;
        }
    }
    public static bool IsEmptyOrFilePath(this string str)
    {
        return str == "" || str.IsFilePath();
    }
    public static string ToFilePath(this string str)
    {
        return str == null ? null : Path.GetFullPath(str);
    }
    public static string ToEmptyOrFilePath(this string str)
    {
        return str == "" ? "" : str.ToFilePath();
    }

    /// <summary>
    /// GTApi.EnumPrinters が返すプリンタ名の一つ
    /// </summary>
    public static bool IsPrinter(this string str)
    {
        bool bFound = false;
        try
        {
            GTApi.EnumPrinters(szItem => !(bFound = szItem == str));
        }
        catch
        {
            return false;
        }
        return bFound;
    }
    /// <summary>
    /// ドット区切りの IPv4 アドレス
    /// </summary>
    public static bool IsIPAddress(this string str)
    {
        string[] parts = str == null ? new string[0] : str.Split('.');
        byte byPart;
        return parts.Length == 4 && parts.All(p => p.IsInteger(p.Length) && p.Length <= 3
            && byte.TryParse(p, out byPart));
    }
    public static bool IsHostName(this string str)
    {
        return str.ToIPAddress() != null;
    }
    /// <summary>
    /// ホスト名を解決した IPv4 アドレス; 解決できなければ null
    /// </summary>
    public static string ToIPAddress(this string str)
    {
        try
        {
            IPAddress address = Dns.GetHostAddresses(str).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? null : address.ToString();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// ローカル時刻の yyyyMMddHHmmss
    /// </summary>
    public static bool IsTime(this string str)
    {
        DateTime time;
        return DateTime.TryParseExact(str, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out time);
    }
    /// <summary>
    /// 1970-01-01 UTC からの秒数; null は 0
    /// </summary>
    public static long ToGTTime(this string str)
    {
        if(str == null)
            return 0;
        DateTime time = DateTime.ParseExact(str, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        return new DateTimeOffset(time).ToUnixTimeSeconds();
    }
}

/// <summary>
/// 印刷位置の計算に使う図形と値の拡張メソッド
/// </summary>
internal static class GeometryExtension
{
    /// <summary>
    /// 中心で回転した四隅: 左上, 右上, 左下, 右下
    /// </summary>
    public static PointF[] RotatesAtCenter(this RectangleF rect, double radians)
    {
        float cx = rect.X + rect.Width / 2;
        float cy = rect.Y + rect.Height / 2;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        PointF[] corners = { new PointF(rect.Left, rect.Top), new PointF(rect.Right, rect.Top),
            new PointF(rect.Left, rect.Bottom), new PointF(rect.Right, rect.Bottom) };
        return Array.ConvertAll(corners, p => new PointF(
            (float)(cx + (p.X - cx) * cos - (p.Y - cy) * sin),
            (float)(cy + (p.X - cx) * sin + (p.Y - cy) * cos)));
    }
    /// <summary>
    /// 点を囲む矩形
    /// </summary>
    public static RectangleF RectangeF(this PointF[] points)
    {
        return RectangleF.FromLTRB(points.Min(p => p.X), points.Min(p => p.Y),
            points.Max(p => p.X), points.Max(p => p.Y));
    }
    /// <summary>
    /// 矩形を収める最小の整数矩形
    /// </summary>
    public static Rectangle Spread(this RectangleF rect)
    {
        return Rectangle.FromLTRB((int)Math.Floor(rect.Left), (int)Math.Floor(rect.Top),
            (int)Math.Ceiling(rect.Right), (int)Math.Ceiling(rect.Bottom));
    }
    public static PointF[] Offsets(this PointF[] points, float dx, float dy)
    {
        return Array.ConvertAll(points, p => new PointF(p.X + dx, p.Y + dy));
    }

    public static bool BelongTo(this int value, params int[] list)
    {
        return Array.IndexOf(list, value) >= 0;
    }
    public static bool BelongTo(this byte value, params byte[] list)
    {
        return Array.IndexOf(list, value) >= 0;
    }
}
