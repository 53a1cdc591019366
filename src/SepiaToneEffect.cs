using UnityEngine;

[AddComponentMenu ("Image Effects/Color Adjustments/Sepia Tone")]
[ExecuteInEditMode]
public class SepiaToneEffect : ImageEffectBase
{
	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// No parameters; the shader assigned in the inspector does all the toning.
		Graphics.Blit (source, destination, material);
	}
}
