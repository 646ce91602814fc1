/*
 * Serializable records that pair each asset path name with its 32-bit CRC.
 */
using System;

namespace AssetBundles
{
    [Serializable]
    public class AssetsCRCConfig
    {
        public AssetsCRC[] arrayAssetsCRC;
    }

    [Serializable]
    public class AssetsCRC
    {
        public string pathName;
        public UInt32 crc;
    }
}
