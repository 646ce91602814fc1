/*
 * Enums naming a data folder kind and a loadable resource kind.
 */
using UnityEngine;

namespace ElneBex.Runtime
{
    public enum DataPathType
    {
        None,
        StreamingAssetsPath,
        PersistentDataPath
    }

    public enum XResourceType
    {
        Prefab,
        Text,
        Scene
    }
}
