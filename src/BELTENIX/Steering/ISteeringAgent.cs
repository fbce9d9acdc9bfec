/*
 * What steering behaviours read from an agent: its transform and top speed.
 */
using UnityEngine;

namespace BELTENIX.Steering {
    public interface ISteeringAgent
    {
        Transform transform { get; }
        float MaxSpeed { get; }
    }
}
