using UnityEngine;

[AddComponentMenu("Image Effects/Displacement/Twirl")]
[ExecuteInEditMode]
public class TwirlEffect : ImageEffectBase
{
	public Vector2 radius = new Vector2(0.3f, 0.3f);
	public float angle = 50f;
	public Vector2 center = new Vector2(0.5f, 0.5f);

	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// Same call as VortexEffect; only the default radius differs, 0.3 here against 0.4.
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
