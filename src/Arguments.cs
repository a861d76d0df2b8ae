/*
 * Parses a command line of the form COMMAND /KEY:VALUE /FLAG ... The command word is stored under
 * the key "", a flag without a value as "", and keys compare without regard to case.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// コマンドライン引数を扱うクラス
/// </summary>
internal class Arguments
{
    private Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 引数を解析する; 0 で成功, 二つ目のコマンド・重複したキー・空のキー名で -1
    /// </summary>
    public int Parse(string[] args)
    {
        values.Clear();
        foreach(string arg in args)
        {
            string szKey = "";
            string szValue = arg;
            if(arg.StartsWith("/"))
            {
                int nColon = arg.IndexOf(':');
                szKey = nColon < 0 ? arg.Substring(1) : arg.Substring(1, nColon - 1);
                szValue = nColon < 0 ? "" : arg.Substring(nColon + 1);
                if(szKey.Length == 0)
                    return -1;
            }
            if(values.ContainsKey(szKey))
                return -1;
            values[szKey] = szValue;
        }
        return 0;
    }

    /// <summary>
    /// キーの値; 無ければ null
    /// </summary>
    public string this[string szKey]
    {
        get
        {
            string szValue;
            return values.TryGetValue(szKey, out szValue) ? szValue : null;
        }
        set
        {
            values[szKey] = value;
        }
    }

    /// <summary>
    /// 指定されたキーがすべて許可リストにあるか
    /// </summary>
    public bool AllowKeys(params string[] keys)
    {
        foreach(string szKey in values.Keys)
        {
            if(Array.FindIndex(keys, k => string.Equals(k, szKey, StringComparison.OrdinalIgnoreCase)) < 0)
                return false;
        }
        return true;
    }
}
