/*
 * Serializable data model for a scene: a config holds root objects, each listing placed assets,
 * plus groups of named points. Every type only stores fields, and the three constructors copy
 * their arguments straight into them, with arrays kept by reference rather than copied.
 */
using System;
using UnityEngine;

/// <summary>
/// Unity serializes only types marked Serializable, so each nested class below carries the
/// attribute as well.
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
	public SceneObjectData[] arraySceneObjectData;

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

[Serializable]
public class SceneObjectData
{
	public string assetName;
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;

	public SceneObjectData(string assetName, Vector3 position, Vector3 rotation, Vector3 scale)
	{
		this.assetName = assetName;
		this.position = position;
		this.rotation = rotation;
		this.scale = scale;
	}
}

[Serializable]
public class PointDataGroup
{
	public string pointRootName;
	public Vector3 pointRootPosition;
	public Vector3 pointRootRotation;
	/// <summary>
	/// Each group stores its points beside one shared root position and rotation.
	/// </summary>
	public PointData[] arrayPointData;
}

[Serializable]
public class PointData
{
	public string name;
	public Vector3 position;
	public bool createL;
	public bool createR;

	public PointData(string name, Vector3 position, bool createL, bool createR)
	{
		this.name = name;
		this.position = position;
		this.createL = createL;
		this.createR = createR;
	}
}
