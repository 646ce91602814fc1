using System;
using UnityEngine;

/// <summary>
/// Serializable so Unity can serialize the public fields, including the nested arrays, whose
/// element types are all marked Serializable too.
/// </summary>
[Serializable]
public class SceneConfig
{
	public string roadName;
	public string modelRoot;
	public SceneObjectRootData[] arraySceneObjectRootData;
	public PointDataGroup[] arrayPointDataGroup;
	public Vector3 rootPosition;
	public Vector3 rootRotation;
	public Vector3 rootScale;
}

[Serializable]
public class SceneObjectRootData
{
	public string objName;
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;
	/// <summary>
	/// Each root entry carries its own transform fields alongside the placements it holds.
	/// </summary>
	public SceneObjectData[] arraySceneObjectData;
}

[Serializable]
public class SceneObjectData
{
	public string assetName;
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;
}

[Serializable]
public class PointDataGroup
{
	public string pointRootName;
	public Vector3 pointRootPosition;
	public Vector3 pointRootRotation;
	public PointData[] arrayPointData;
}

[Serializable]
public class PointData
{
	public string name;
	public Vector3 position;
}
