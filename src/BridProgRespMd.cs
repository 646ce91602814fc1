/// <summary>
/// Serializable bridge progress response: ext names a bridge with direction and length, and its
/// list holds spans of coded item arrays with integer states.
/// </summary>
[System.Serializable]
public class BridProgRespMd
{
    public BridProgExt ext;
}

[System.Serializable]
public class BridProgExt
{
    public int direction;
    public float length;
    public BridProgSpan[] list;
    public string name;
}

[System.Serializable]
public class BridProgSpan
{
    public BridProgItem[] ct;
    public BridProgItem[] dz;
    public BridProgItem[] gl;
    public BridProgItem[] zj;
    public BridProgItem[] jl;
}

[System.Serializable]
public class BridProgItem
{
    public string bh;
    public int state;
}
