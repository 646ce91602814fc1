/*
 * Plain serializable containers that JsonUtility fills from two web responses: a child project
 * list, whose sd array feeds the pulldown, and a tunnel geology forecast, whose ext holds tunnel
 * mileages and per-segment forecastData.
 */
using System;

/// <summary>
/// 子项目列表/得到工点列表响应参数
/// </summary>
[Serializable]
public class ChildProjRespMd
{
    public bool state;
    public string msg;
    public ChildProjExt ext;
}
[Serializable]
public class ChildProjExt
{
    public ChildProjList list;
}
[Serializable]
public class ChildProjList
{
    public ChildProjItem[] ql;
    /// <summary>
    /// Of the two arrays, the controller reads only sd.
    /// </summary>
    public ChildProjItem[] sd;
}
[Serializable]
public class ChildProjItem
{
    public int id;
    public string name;
    public int type;
}

/// <summary>
/// 隧道地质预报数据响应参数
/// </summary>
[Serializable]
public class GeoForecastRespMd
{
    public bool state;
    public string msg;
    public GeoForecastExt ext;
}

[Serializable]
public class GeoForecastExt
{
    public int id;
    public int direction;
    public float excavationLength;
    public string forcastMethod;
    public string forcastTime;
    /// <summary>
    /// Mileages share units with excavationLength; the controller subtracts mileage_left from them
    /// to get distances along the forecast range.
    /// </summary>
    public float mileage_left;
    public float mileage_right;
    public float mileage_tunnelFace;
    /// <summary>
    /// Click picking takes the first segment whose scaled right end lies past the hit, so segment
    /// order matters.
    /// </summary>
    public GeoForecastData[] forecastData;
}

[Serializable]
public class GeoForecastData
{
    /// <summary>
    /// Comma-separated hazard names; an empty string means the segment has no warning.
    /// </summary>
    public string geologicHazard;
    public float mileage_right;
    public float mileage_left;
    public string forcastConclusion;
    public string rockGrade_design;
    public string rockGrade_forcast;
}
