/// <summary>
/// A melee attack carried by a dash: it speeds up to DashSpeed, holds and slows down again within
/// DashDuration. DashDistance places the attacker before it starts.
/// </summary>
[System.Serializable]
public class DashAttackData : MeleeAttackData {
    public float DashDuration;
    public float DashSpeed;
    public float DashAccelerationTime;
    public float DashDecelerationTime;
    public float DashDistance;
}
