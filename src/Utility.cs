/*
 * The part of Utility that fills in defaults after loading settings XML: a field whose element the
 * file leaves out gets the default that XmlElementDefaultTable lists for it, instead of zero.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

partial class Utility
{
    /// <summary>
    /// ファイルに無い要素のフィールドへ既定値を設定する
    /// </summary>
    private static TYPE ApplyDefaultsForMissingXmlElements<TYPE>(string file, TYPE value)
    {
        Dictionary<string, object> defaults;
        if(!XmlElementDefaultTable.TryGetValue(typeof(TYPE), out defaults))
            return value;
        HashSet<string> nameSet = LoadXmlElementNameSet(file);
        if(nameSet == null)
            return value;

        // A struct is boxed once so that SetValue changes the copy that is returned.
        object boxed = value;
        foreach(FieldInfo field in typeof(TYPE).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            string szName = ResolveXmlElementName(field);
            object objDefault;
            if(!nameSet.Contains(szName) && defaults.TryGetValue(szName, out objDefault))
                field.SetValue(boxed, objDefault);
        }
        return (TYPE)boxed;
    }
}
