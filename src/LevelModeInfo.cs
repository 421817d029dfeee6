using System;
using System.Collections.Generic;

/// <summary>
/// 关卡模式信息,用于指定当前关卡的<see cref="LevelMode" />.
/// </summary>    
public class LevelModeInfo
{
    /// <summary>
    /// 关卡模式池.
    /// </summary>
    private HashSet<LevelModeType> _modeTypes;

    /// <summary>
    /// 构造函数.
    /// </summary>
    public LevelModeInfo()
    {
        _modeTypes = new HashSet<LevelModeType>();
    }

    /// <summary>
    /// 添加模式类型.
    /// </summary>      
    /// <param name="type"></param>
    public void AddType(LevelModeType type)
    {
        // The HashSet already ignores duplicates, so this check only avoids a second lookup.
        if (_modeTypes.Contains(type)) return;
        _modeTypes.Add(type);
    }

    /// <summary>
    /// 关卡是否拥有指定模式.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public Boolean HasType(LevelModeType type)
    {
        return _modeTypes.Contains(type);
    }

    /// <summary>
    /// Modes are listed in set enumeration order, each followed by " ; "; with no modes the result
    /// is just "LevelMode: ".
    /// </summary>
    public override string ToString()
    {
        string rt = null;
        HashSet<LevelModeType>.Enumerator etor = _modeTypes.GetEnumerator();
        while (etor.MoveNext())
        {
            rt += etor.Current.ToString();
            rt += " ; ";
        }
        return "LevelMode: " + rt;
    }
}
