/*
 * Serializable shape of a tunnel data response: a message, a state flag and ext entries. Each
 * entry gives a direction and work direction plus model data, plan entries and progress records.
 * The model data lists uploaded sections with begin mileages on both sides. Each section also
 * holds four coded groups, each made of one length and two stake values.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TunnelIdListMd
{
    public TunnelListExt[] ext;
    public string msg;
    public bool state;

}
#region 数据模型 
#region Max
[System.Serializable]
public class TunnelListExt
{
    public TunnelList data;
    public int direction;
    public int workDirection;

}

[System.Serializable]
public class TunnelList
{
    public TunnelModleData modledata;
    public TunnelPlanList[] planList;
    public TunnelProgressData[] progressdata;
}

[System.Serializable]
public class TunnelModleData
{
    public int digWay;
    public int direction;
    public double inclinedShaftLocation;
    /// <summary>
    /// length is a float, while the shaft and zhinfor values beside it are doubles.
    /// </summary>
    public float length;
    public double length_inclinedShaft;
    public string name;
    public TunnelUploadNameList[] uploadNameList;
    public double zhinfor_l;
    public double zhinfor_r;
}

[System.Serializable]
public class TunnelPlanList
{
    public string planTime;
    /// <summary>
    /// Plan length and actual length for one planTime, both as doubles.
    /// </summary>
    public double planLength;
    public double length_fact;
}

[System.Serializable]
public class TunnelUploadNameList
{
    public int cid;
    public double ec_length_f;
    public double eclczh_f;
    public double eclczh_p;
    public double length_inclinedShaft;
    public double mileage_begin_left;
    public double mileage_begin_right;
    public double sd_length_f;
    public double sdlczh_f;
    public double sdlczh_p;
    public string uploadName;
    public int uploadNameId;
    public double xd_length_f;
    public double xdlczh_f;
    public double xdlczh_p;
    public double yg_length_f;
    public double yglczh_f;
    public double yglczh_p;
}

[System.Serializable]
public class TunnelProgressData
{
    public double fact;
    public double percent;
    public double plan;
    /// <summary>
    /// type is an int here, whereas ProgressDataMd stores it as a float.
    /// </summary>
    public int type;
}
#endregion
#endregion
