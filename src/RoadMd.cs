/*
 * Serializable classes that JsonUtility fills from the road progress reply: a state flag and
 * message around one record of name, scene type, pile range and quantities.
 */
using System;
using UnityEngine;

/// <summary>
/// 公路监控模块数据
/// </summary>
[Serializable]
public class RoadProgData
{
    public RoadDataExt ext;
    public string msg;
    public bool state;
}
[Serializable]
public class RoadDataExt
{
    public string name;
    public RoadSceneType type;

    public float startPile;
    public float endPile;

    public float totalExcavation;
    public float currentExcavation;

    public float totalFill;
    public float currentFill;
}
