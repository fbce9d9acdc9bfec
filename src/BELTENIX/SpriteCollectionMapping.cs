/*
 * ScriptableObject asset holding a list of old-to-new sprite pairs, each side identified by a
 * collection GUID string and a sprite id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BELTENIX
{
    [Serializable]
    public class SpriteEntry
    {
        public string CollectionGuid;
        public int SpriteId;
    }

    [Serializable]
    public class MappingEntry
    {
        public SpriteEntry Old;
        public SpriteEntry New;
    }

    public class SpriteCollectionMapping : ScriptableObject
    {
        public List<MappingEntry> CollectionMap;
    }
}
