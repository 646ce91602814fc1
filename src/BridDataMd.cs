/// <summary>
/// Serializable shape of a bridge data response: a message, a state flag and ext entries. Each ext
/// entry pairs a work direction with model data, plan entries and progress records.
/// </summary>
[System.Serializable]
public class BridDataMd
{
    public BridDataExt[] ext;
    public string msg;
    public bool state;
}

[System.Serializable]
public class BridDataExt
{
    public BridData data;
    public int workDirection;
}

[System.Serializable]
public class BridData
{
    public ModelDataMd modledata;
    public PlanListMd[] planlist;
    public ProgressDataMd[] progressdata;
}

[System.Serializable]
public class ModelDataMd
{
    public int direction;
    public float length;
    /// <summary>
    /// Each StateListMd groups StateMd items under five arrays keyed by short codes.
    /// </summary>
    public StateListMd[] list;
    public string name;
    /// <summary>
    /// Both zhinfor values are floats here but doubles in TunnelModleData.
    /// </summary>
    public float zhinfor_l;
    public float zhinfor_r;
}

[System.Serializable]
public class PlanListMd
{
}

[System.Serializable]
public class ProgressDataMd
{
    public float fact;
    public float percent;
    public float plan;
    public float type;
}

[System.Serializable]
public class StateListMd
{
    public StateMd[] ct;
    public StateMd[] dz;
    public StateMd[] gl;
    public StateMd[] jl;
    public StateMd[] zj;
}

[System.Serializable]
public class StateMd
{
    /// <summary>
    /// StateMd pairs a code bh with a boolean state, unlike the integer state in BridProgItem.
    /// </summary>
    public string bh;
    public bool state;
}
