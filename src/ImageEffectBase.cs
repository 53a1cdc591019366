using UnityEngine;

[RequireComponent(typeof (Camera))]
[AddComponentMenu("")]
public class ImageEffectBase : MonoBehaviour {

	public Shader shader;
	private Material m_Material;

	// Called when start
	protected virtual void Start ()
	{
		// Disable if we don't support image effects
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}

		// Disable the image effect if the shader can't
		// run on the users graphics card
		if (!shader || !shader.isSupported)
		{
			enabled = false;
		}
	}

	protected Material material
	{
		get {
			// Create the material if the shader hasn't already been created
			if (m_Material == null) {
				// Created lazily on first access and reused until OnDisable destroys it.
				m_Material = new Material (shader);
				// HideAndDontSave keeps it out of saved scenes, so it is freed only by hand.
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_Material;
		}

	}

	// Called when need to destroy the material
	protected virtual void OnDisable()
	{
		if(m_Material)
		{
			DestroyImmediate(m_Material);
		}
	}
}
