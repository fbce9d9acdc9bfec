using UnityEngine;

public partial class ChargeGateBar : MonoBehaviour
{
	const float TRANSITION_TIME = 0.1f;

	public ChargeGate ChargeGate;

	SpriteRenderer spriteRenderer;

	public float MaxHeight = 55f;

	public float YellowThreshold = 0.3f;

	void Awake()
    {
		spriteRenderer = GetComponent<SpriteRenderer>();
		
		// Starts invisible; UpdateSprite is expected to set the visible state from the gate's
		// current fill.
		spriteRenderer.SetAlpha(0);
		ChargeGate.OnFillChanged += UpdateSprite;
		UpdateSprite();
    }

	void OnDestroy()
	{
		ChargeGate.OnFillChanged -= UpdateSprite;
	}
}
