/*
 * Serializable project setup: a target position and camera rotation, a project id, named places
 * with positions, and panel entries with pile, length, rock, start date and position.
 */
using UnityEngine;
/// <summary>
/// 项目的基本数据model
/// </summary>
[System.Serializable]
public class ProjectInfo
{
    public Vector3 targetPosition;
    public Vector3 cameraRotate;
    public int pid;
    public Place[] place;
    public PannelInfo[] pannelInfo;
}

[System.Serializable]
public class Place
{
    public string name;
    public string title;
    public Vector3 position;
}

[System.Serializable]
public class PannelInfo
{
    public int cid;
    public string name;
    public string pile;
    public string length;
    public Vector3 position;
    public int type;
    public string rock;
    public string startDate;
}
