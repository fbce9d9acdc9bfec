/*
 * A bar that mirrors a ChargeGate's fill. It redraws on each OnFillChanged using short scale and
 * color tweens.
 */
using UnityEngine;
using DG.Tweening;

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
		
		// Starts transparent so nothing shows before the first fill.
		spriteRenderer.SetAlpha(0);
		ChargeGate.OnFillChanged += UpdateSprite;
		UpdateSprite();
    }

	void OnDestroy()
	{
		ChargeGate.OnFillChanged -= UpdateSprite;
	}

	void UpdateSprite()
	{
		// Hidden while empty; red below YellowThreshold, then yellow, green when full.
		float fill = ChargeGate.Hits / (float)ChargeGate.HitsToFill;
		Color color = ChargeGate.IsFull ? Color.green : fill >= YellowThreshold ? Color.yellow : Color.red;
		color.a = ChargeGate.Hits > 0 ? 1f : 0f;
		Vector3 scale = transform.localScale;
		// Height is MaxHeight times fill: 2 of 5 hits gives 55 × 0.4 = 22, colored yellow since
		// 0.4 ≥ 0.3.
		transform.DOScale(new Vector3(scale.x, MaxHeight * fill, scale.z), TRANSITION_TIME);
		spriteRenderer.DOColor(color, TRANSITION_TIME);
	}
}
