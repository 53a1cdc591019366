using UnityEngine;

[AddComponentMenu("Image Effects/Displacement/Vortex")]
[ExecuteInEditMode]
public class VortexEffect : ImageEffectBase
{
	public Vector2 radius = new Vector2(0.4f, 0.4f);
	public float angle = 50f;
	public Vector2 center = new Vector2(0.5f, 0.5f);

	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// Same call as TwirlEffect; the default radius here is 0.4 instead of 0.3.
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
