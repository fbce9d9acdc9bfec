using UnityEngine;

/// <summary>
/// Used to resolve differences in tk2d color and scale naming convention between animations running 
/// in Editor vs. Devices.
/// </summary>
[ExecuteInEditMode]
public class tk2dAnimationAdapter : MonoBehaviour 
{
	/// <summary>
	/// Overrides the sprite's colour and scale every frame, including in the editor, so animated
	/// values on this component win.
	/// </summary>
	private tk2dBaseSprite sprite;
	public Color Color = Color.white;
	public Vector3 Scale = Vector3.one;

	void Start()
	{
		sprite = GetComponent<tk2dBaseSprite>();

		DoUpdate();
	}

	void LateUpdate()
	{
		DoUpdate();
	}

	private void DoUpdate()
	{
		if(sprite != null)
		{
			// Writes only on change, avoiding needless sprite rebuilds each frame.
			if(sprite.color != Color || sprite.scale != Scale)
			{
				sprite.color = Color;
				sprite.scale = Scale;
			}
		}
	}
}
