using UnityEngine;

[System.Serializable]
public class CameraShakeData
{
    public float m_duration;
    public float m_intensity = 1.0f;
    public float m_falloff = 1.0f;
}

public class MenuCamera : MonoBehaviour
{
    [SerializeField]
    private float m_minWidth;

    private void Start()
    {
        // The camera registers itself as the menu camera before any height change.
        SystemMain.SetCameraMenu(GetComponent<Camera>());

        // The scene's orthographic size is the floor; the width rule can only make the view
        // taller.
        m_originalHeight = this.GetComponent<Camera>().orthographicSize;
        UpdateCameraHeight();
    }

    void Update()
    {
        UpdateCameraHeight();

        Vector2 shakeOffset = Vector2.zero;
        if (m_shakeIntensity > 0)
        {
            // Each axis is 4 * intensity * a sine, clamped to plus or minus intensity, so the
            // offset spends most of its time at the limits; y runs at twice x's frequency.
            shakeOffset = new Vector2(Mathf.Clamp(4 * m_shakeIntensity * Mathf.Sin(m_shakeSpeed * Time.time), -m_shakeIntensity, m_shakeIntensity),
                                      Mathf.Clamp(4 * m_shakeIntensity * Mathf.Sin(2 * m_shakeSpeed * Time.time), -m_shakeIntensity, m_shakeIntensity));

            if (m_shakeDurationTimer > 0)
            {
                m_shakeDurationTimer -= Time.deltaTime;
                if (m_shakeDurationTimer <= 0.0f)
                {
                    // On the frame the timer runs out, the overshoot is negative, so intensity
                    // drops by falloff times the time past the end.
                    m_shakeIntensity += m_shakeFalloff * m_shakeDurationTimer;
                }
            }
            else
            {
                // Once the duration is over, intensity decays linearly; it may end just below
                // zero, which stops the shake.
                m_shakeIntensity -= m_shakeFalloff * Time.deltaTime;
            }
        }

        Transform t = transform;
        Vector2 pos = t.position;
        // The last offset is removed before the new one is added, so other movement of the camera
        // is kept and shakes never accumulate.
        pos -= m_prevShakeOffset;
        pos += shakeOffset;

        m_prevShakeOffset = shakeOffset;
        t.position = pos.WithZ(t.position.z);
    }

    void UpdateCameraHeight()
    {
        if (m_minWidth > 0.0f)
        {
            // Height is set so the width is at least m_minWidth, e.g. min width 16 with aspect 2
            // gives size 8, used only if larger than the original.
            GetComponent<Camera>().orthographicSize = Mathf.Max(m_minWidth / GetComponent<Camera>().aspect, m_originalHeight);
        }
    }

    public void Shake(CameraShakeData shakeData)
    {
        //only shake if we need to based on multipliers - 0 means to disable all screenshake. only allow screenshake to override current screenshake if it's stronger, to avoid problems with looping.
        float intensity = shakeData.m_intensity * m_shakeIntensityMult * SystemMenu.GetScreenshakeMultiplier();
        // A weaker shake never replaces a stronger running one; a multiplier of zero therefore
        // never starts a shake.
        if (intensity > m_shakeIntensity)
        {
            m_shakeDurationTimer = shakeData.m_duration;
            m_shakeIntensity = intensity;
            m_shakeFalloff = shakeData.m_falloff * m_shakeFalloffMult;
        }
    }

    public void Shake(float intensity, float duration, float falloff)
    {
        //only shake if we need to based on multipliers - 0 means to disable all screenshake. only allow screenshake to override current screenshake if it's stronger, to avoid problems with looping.
        intensity *= m_shakeIntensityMult * SystemMenu.GetScreenshakeMultiplier();
        if (intensity > m_shakeIntensity)
        {
            m_shakeDurationTimer = duration;
            m_shakeIntensity = intensity;
            m_shakeFalloff = falloff * m_shakeFalloffMult;
        }
    }

    public void Shake(float intensity, float duration)
    {
        //only shake if we need to based on multipliers - 0 means to disable all screenshake. only allow screenshake to override current screenshake if it's stronger, to avoid problems with looping.
        intensity *= m_shakeIntensityMult * SystemMenu.GetScreenshakeMultiplier();
        if (intensity > m_shakeIntensity)
        {
            m_shakeDurationTimer = duration;
            m_shakeIntensity = intensity;
            m_shakeFalloff = 1.0f * m_shakeFalloffMult;
        }
    }

    public void Shake(float intensity)
    {
        //only shake if we need to based on multipliers - 0 means to disable all screenshake. only allow screenshake to override current screenshake if it's stronger, to avoid problems with looping.
        intensity *= m_shakeIntensityMult * SystemMenu.GetScreenshakeMultiplier();
        if (intensity > m_shakeIntensity)
        {
            // A zero duration skips the hold, so this shake starts decaying from the next frame.
            m_shakeDurationTimer = 0.0f;
            m_shakeIntensity = intensity;
            m_shakeFalloff = 1.0f * m_shakeFalloffMult;
        }
    }

    /// <summary>
    /// These wrappers let the shake be triggered by Unity messages by name.
    /// </summary>
    private void MsgShake(float intensity, float duration, float falloff)
    {
        Shake(intensity, duration, falloff);
    }

    private void MsgShake(float intensity, float duration)
    {
        Shake(intensity, duration);
    }

    private void MsgShake(float intensity)
    {
        Shake(intensity);
    }

    [SerializeField]
    private float m_shakeIntensityMult = 1.0f;
    [SerializeField]
    private float m_shakeFalloffMult = 10.0f;
    [SerializeField]
    private float m_shakeSpeed = 40.0f;
    private float m_originalHeight;
    private float m_shakeIntensity;
    private float m_shakeDurationTimer;
    private float m_shakeFalloff = 1.0f;

    private Vector2 m_prevShakeOffset = Vector2.zero;
}
