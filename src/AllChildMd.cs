/// <summary>
/// Serializable response holding a message, a state flag and an ext whose list carries id, name and
/// type entries.
/// </summary>
[System.Serializable]
public class AllChildMd
{
    public string msg;
    public bool state;
    public AllChildExt ext;
}



[System.Serializable]
public class AllChildExt
{
    public AllChildList[] list;
}



[System.Serializable]
public class AllChildList
{
    public int id;
    public string name;
    public int type;
}
