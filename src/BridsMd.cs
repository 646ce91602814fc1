/*
 * Serializable geometry model for bridges: BridsMd lists bridges, each with a length, a type and
 * spans. A span carries its overall height, left stake, ground height and a row count, plus one
 * array per component kind, such as beams, piers, tie beams, pile caps, foundations, cap beams and
 * abutments. Most component classes pair a height with a local height, width and name code. Each
 * constructor copies its arguments into the same-named fields.
 */
using System;

[System.Serializable]
public class BridsMd
{
    public BridInfoMd[] brids;
}

[System.Serializable]
public class BridInfoMd
{
    public float length;
    public int type;
    public SpanInfoMd[] spans;

}
/// <summary>
/// 桥数据模型
/// </summary>
[System.Serializable]
public class SpanInfoMd
{
    public float height;//总高度

    public float leftLength;//左侧路桩号

    public float terrinHeight;//地面高

    public TlengthInfoMd[] tbeamLength;//t型梁长度
    public XlengthInfoMd[] xbeamLength;//x型梁长度
    public KlengthInfoMd[] kbeamLength;//k型梁长度
    /// <summary>
    /// Unlike the T and K beam kinds, BoxGirder keeps both an independent height and a relative
    /// height.
    /// </summary>
    public BoxGirder[] boxGirder;// 箱型梁长度

    public PierInfoMd[] piers; //墩柱长度
    /// <summary>
    /// piers2 uses PierInfoMd2, which adds an xDelta offset to the same four values as PierInfoMd.
    /// </summary>
    public PierInfoMd2[] piers2; //墩柱长度

    public SlenderBeamInfoMd[] slenderBeams;//系梁长度

    public CushionCapInfoMd[] cushionCaps;//承台长度
    
    public FoundationInfoMd[] foundations;//基础长度

    public CapBeamInfoMd[] capBeams;//盖梁长度

    public BulkHeadMd[] bulkHeads;//桥台长度
    /// <summary>
    /// bulkHeads2 uses BulkHeadMd2, which lacks the dir value of BulkHeadMd.
    /// </summary>
    public BulkHeadMd2[] bulkHeads2;//桥台长度

    public int rowCount;
}

[System.Serializable]
public class BoxGirder//箱型梁
{
    /// <summary>
    /// Argument order is height, localHeight, width, then localLength, so new BoxGirder(2f, 1.5f,
    /// 12f, 30f, name) sets localLength to 30 and width to 12.
    /// </summary>
    public BoxGirder(float height, float localHeight, float width, float locallength,string name)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.localLength = locallength;
        this.name = name;
    }
    public float height;// 独立高
    public float localHeight;//相对高
    public float width;// 独立宽
    public float localLength;//相对长
    public string name;
}

[System.Serializable]
public class TlengthInfoMd//T型盖梁
{

    /// <summary>
    /// Length comes before width here, so new TlengthInfoMd(1.8f, 25f, 2.4f, name) gives
    /// localLength 25 and width 2.4.
    /// </summary>
    public TlengthInfoMd(float height, float locallength,float width,string name)
    {
        this.height = height;
        this.localLength = locallength;
        this.width = width;
        this.name = name;
    }
    public float height;
    public float localLength;
    public float width;
    public string name;
}

[System.Serializable]
public class XlengthInfoMd//过渡段
{
    /// <summary>
    /// Holds only a relative length; no height, width or name is kept for this part.
    /// </summary>
    public XlengthInfoMd(float locallength)
    {
        this.localLength = locallength;
    }
    public float localLength;
}

[System.Serializable]
public class KlengthInfoMd//K型盖梁
{
    /// <summary>
    /// Same argument order as TlengthInfoMd: height, length, width, then name.
    /// </summary>
    public KlengthInfoMd(float height, float locallength, float width, string name)
    {
        this.height = height;
        this.localLength = locallength;
        this.width = width;
        this.name = name;
    }
    public float height;// 独立高
    public float localLength;//相对长
    public float width;// 独立宽
    public string name;
}

[System.Serializable]
public class PierInfoMd
{
    public PierInfoMd(float height, float localHeight, float width, string name)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
    }
    public float height;//相对高  （盖梁相对桥面）
    public float localHeight;//单独高 （墩柱独立）
    public float width;// 独立宽
    public string name;//编号
}

[System.Serializable]
public class PierInfoMd2
{
    /// <summary>
    /// Same as PierInfoMd, with a fifth argument copied into xDelta.
    /// </summary>
    public PierInfoMd2(float height, float localHeight, float width, string name,float xdelta)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
        this.xDelta = xdelta;
    }
    public float height;//相对高  （盖梁相对桥面）
    public float localHeight;//单独高 （墩柱独立）
    public float width;// 独立宽
    public string name;//编号
    public float xDelta;//偏移
}

[System.Serializable]
public class SlenderBeamInfoMd
{
    public SlenderBeamInfoMd(float height, float localHeight, float width, string name)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
    }
    public float height;//相对高  （盖梁相对桥面）
    public float localHeight;//单独高 （墩柱独立）
    public float width;// 独立宽
    public string name;//编号
}

[System.Serializable]
public class CapBeamInfoMd
{
    public CapBeamInfoMd(float height, float localHeight, float width, string name)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
    }
    public float height;//相对高  （盖梁相对桥面）
    public float localHeight;//单独高 （墩柱独立）
    public float width;// 独立宽
    public string name;//编号
}

[System.Serializable]
public class CushionCapInfoMd
{
    public CushionCapInfoMd(float height, float localHeight, float width, string name)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
    }
    public float height;//相对高  （盖梁相对桥面）
    public float localHeight;//单独高 （墩柱独立）
    public float width;// 独立宽
    public string name;//编号
}


[System.Serializable]
public class FoundationInfoMd
{
    /// <summary>
    /// xDelta is not a constructor argument, so it stays 0 for objects built here and is filled
    /// only through serialization or direct assignment.
    /// </summary>
    public FoundationInfoMd(float height, float localHeight, float width, string name)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
    }
    public float height;//相对高  （盖梁相对桥面）
    public float localHeight;//单独高 （墩柱独立）
    public float xDelta;//x偏移
    public float width;// 独立宽
    public string name;//编号
}

[System.Serializable]
public class BulkHeadMd
{
    /// <summary>
    /// dir is optional and becomes 1 when a caller passes only four arguments; no value is checked
    /// or restricted.
    /// </summary>
    public BulkHeadMd(float height, float localHeight, float width, string name,int dir=1)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
        this.dir = dir;
    }

    public float height;
    public float localHeight;
    public float width;
    public string name;
    public int dir;
}
[System.Serializable]
public class BulkHeadMd2
{
    /// <summary>
    /// Same four values as BulkHeadMd, without dir.
    /// </summary>
    public BulkHeadMd2(float height, float localHeight, float width, string name)
    {
        this.height = height;
        this.localHeight = localHeight;
        this.width = width;
        this.name = name;
    }

    public float height;
    public float localHeight;
    public float width;
    public string name;
}
