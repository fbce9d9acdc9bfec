using System;
using UnityEngine;

namespace BELTENIX
{
    /// <summary>
    /// A Guid in a form Unity can serialize. The default value is the invalid (empty) ID.
    /// ToGuid() equals new Guid(ToBytes()), so IDs compare the same either way.
    /// </summary>
    [Serializable]
    public struct UnityGuid : IEquatable<UnityGuid>
    {
        [SerializeField]
        private uint a;
        [SerializeField]
        private uint b;
        [SerializeField]
        private uint c;
        [SerializeField]
        private uint d;

        public static UnityGuid FromGuid(Guid guid)
        {
            return FromBytes(guid.ToByteArray());
        }

        public static UnityGuid FromBytes(byte[] bytes)
        {
            return new UnityGuid
            {
                a = BitConverter.ToUInt32(bytes, 0),
                b = BitConverter.ToUInt32(bytes, 4),
                c = BitConverter.ToUInt32(bytes, 8),
                d = BitConverter.ToUInt32(bytes, 12),
            };
        }

        public byte[] ToBytes()
        {
            var bytes = new byte[16];
            BitConverter.GetBytes(a).CopyTo(bytes, 0);
            BitConverter.GetBytes(b).CopyTo(bytes, 4);
            BitConverter.GetBytes(c).CopyTo(bytes, 8);
            BitConverter.GetBytes(d).CopyTo(bytes, 12);
            return bytes;
        }

        public Guid ToGuid()
        {
            return new Guid(ToBytes());
        }

        public bool IsValid()
        {
            return (a | b | c | d) != 0;
        }

        public bool Equals(UnityGuid other)
        {
            return a == other.a && b == other.b && c == other.c && d == other.d;
        }

        public override bool Equals(object obj)
        {
            return obj is UnityGuid && Equals((UnityGuid)obj);
        }

        public override int GetHashCode()
        {
            return (int)(a ^ (b << 7) ^ (c << 13) ^ (d << 19));
        }

        public static bool operator ==(UnityGuid x, UnityGuid y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(UnityGuid x, UnityGuid y)
        {
            return !x.Equals(y);
        }

        public override string ToString()
        {
            return ToGuid().ToString();
        }
    }

    /// <summary>
    /// Marks a UnityGuid field as the ID of an item of the given type (the editor's item picker).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ItemIDAttribute : PropertyAttribute
    {
        public readonly Type ItemType;

        public ItemIDAttribute(Type itemType)
        {
            ItemType = itemType;
        }
    }

    /// <summary>
    /// Where a picked up or persisted item goes (see Gameplay.GetInventory).
    /// </summary>
    public enum InventoryType
    {
        Permanent,
        Zone,
        Room,
        QuestKeep,
    }
}
