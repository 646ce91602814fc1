using System;
using UnityEngine;

[System.Serializable]
/// <summary>
/// 场景配置文件
/// </summary>
public class SceneConfig
{
    //1.路名
    public string roadName;
    //2.模型根名称
    public string modelRoot;
    //3.父物体配置集合
    public SceneObjectRootData[] arraySceneObjectRootData;
    //4.点列表配置集合
    public PointDataGroup[] arrayPointDataGroup;
}


[System.Serializable]
public class SceneObjectRootData
{
    public string objName;
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;

    public SceneObjectData[] arraySceneObjectData;

    /// <summary>
    /// Stores the passed array itself, not a copy, so later changes to that array show here.
    /// </summary>
    public SceneObjectRootData(string objName, Vector3 position, Vector3 rotation, Vector3 scale,
        SceneObjectData[] arraySceneObjectData)
    {
        this.objName = objName;
        this.position = position;
        this.rotation = rotation;
        this.scale = scale;

        this.arraySceneObjectData = arraySceneObjectData;
    }
}


[System.Serializable]
public class SceneObjectData
{
    public string assetName;
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;

    /// <summary>
    /// All four values must be given; there is no empty constructor.
    /// </summary>
    public SceneObjectData(string assetName, Vector3 position, Vector3 rotation, Vector3 scale)
    {
        this.assetName = assetName;
        this.position = position;
        this.rotation = rotation;
        this.scale = scale;

    }

}

/// <summary>
/// Declares no constructor, so it gets the empty one, unlike its neighbours here.
/// </summary>
[System.Serializable]
public class PointDataGroup
{
    public string pointRootName;
    public Vector3 pointRootPosition;
    public Vector3 pointRootRotation;
    public PointData[] arrayPointData;
}

[System.Serializable]
public class PointData
{
    public string name;
    public Vector3 position;
    public bool createL;
    public bool createR;

    /// <summary>
    /// createL and createR are stored as given; nothing here checks them against each other.
    /// </summary>
    public PointData(string name, Vector3 position, bool createL, bool createR)
    {
        this.name = name;
        this.position = position;
        this.createL = createL;
        this.createR = createR;
    }
}
