/// <summary>
/// 用来描述一个关卡所属的Zone的参数
/// </summary>
public struct ZoneIdentifier
{
    // 用来描述Zone的编号
    public int id;

    // 用来描述Zone的类型，如果为null或空串的话，就按id处理
    public string name;

    public ZoneIdentifier(int id, string name)
    {
        this.id = id;
        this.name = name;
    }
    /// <summary>
    /// 用来判断这是ID描述还是名字描述
    /// </summary>
    public bool isInstance
    {
        // True when a non-empty name is set, so the name describes the zone; otherwise the id
        // does.
        get { return !string.IsNullOrEmpty(name); }
    }
}
