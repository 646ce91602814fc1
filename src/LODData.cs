/*
 * Plain holder of settings and three callbacks; it has no logic, so other code sets and invokes
 * every field.
 */
using System;
using UnityEngine;
using ElneBex.Runtime;

public class LODData
{
	public string[] arrayConfig;

	public int eachBlockRange;

	public int insideOffset;

	public string[] arrayAssetsNamePriority;

	public float maxRange;

	public Action<DynamicSceneObject[]> OnEnter;

	public Action OnStay;

	public Action OnExit;
}
