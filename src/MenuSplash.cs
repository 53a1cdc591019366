/*
 * Runs a splash screen: it picks the next scene for the current platform, fades the sprites under
 * m_toFade from opaque to transparent, holds, fades them back to opaque, then loads that scene.
 * Update sets the skip flag that cuts the hold short, and in cabinet mode it loads the main menu
 * at once.
 */
using UnityEngine;
using System.Collections;

public class MenuSplash : MonoBehaviour
{
    [System.Serializable]
    public class PlatformNextSceneData
    {
        public string m_nextScene = string.Empty;
        [BitMask(typeof(ePlatform))] public ePlatform m_platforms = (ePlatform)(-1);
    }

    private bool m_skip = false;
    [SerializeField] private GameObject m_toFade;
    [SerializeField] private float m_fadeInTime = 0.5f;
    [SerializeField] private float m_waitTime = 0.5f;
    [SerializeField] private float m_fadeOutTime = 0.5f;
    [SerializeField] private float m_nextSceneWaitTime = 0.25f;
    [SerializeField] private string m_nextScene = "SceneMenuMain";
    [SerializeField] private PlatformNextSceneData[] m_nextScenePlatformOverrides;

    private void Start()
    {
        // Each matching override is applied in turn, so the last one whose platform bits overlap
        // Constants.Platform wins; with none, m_nextScene keeps its serialized value.
        foreach(var data in m_nextScenePlatformOverrides)
        {
            if((data.m_platforms & Constants.Platform) != 0)
            {
                m_nextScene = data.m_nextScene;
            }
        }

        foreach (var spr in m_toFade.GetComponentsInChildren<exSprite>())
        {
            spr.color = spr.color.WithAlpha(1.0f);
        }
        StartCoroutine(CoroutineSplash());
        m_skip = false;
    }

    private void Update()
    {
        // Recomputed every frame, so a skip is seen only on a frame where one of these inputs went
        // down during the hold.
        m_skip = SystemInput.InputDown(eInput.Action) | SystemInput.InputDown(eInput.Start) | SystemInput.InputDown(eInput.Alt);

        if (SystemInput.GetCabinetMode())
        {
            SystemMain.LoadLevel("SceneMenuMain");
        }
    }

    private IEnumerator CoroutineSplash()
    {
        var alpha = 1.0f;
        while (alpha > 0.0f)
        {
            // Alpha moves by frame time over the duration, e.g. 0.5 s at 60 fps steps about 0.033
            // per frame and takes about 30 frames.
            alpha -= Time.deltaTime / m_fadeInTime;
            foreach (var sprite in m_toFade.GetComponentsInChildren<exSprite>())
            {
                sprite.color = sprite.color.WithAlpha(alpha);
            }
            yield return Wait.WaitForEndOfFrame(this);
        }
        var time = m_waitTime;
        while (!m_skip && time > 0.0f)
        {
            time -= Time.deltaTime;
            yield return Wait.WaitForEndOfFrame(this);
        }
        while (alpha < 1.0f)
        {
            alpha += Time.deltaTime / m_fadeOutTime;
            foreach (var sprite in m_toFade.GetComponentsInChildren<exSprite>())
            {
                sprite.color = sprite.color.WithAlpha(alpha);
            }
            yield return Wait.WaitForEndOfFrame(this);
        }
        yield return Wait.WaitForTime(this, m_nextSceneWaitTime);
        SystemMain.LoadLevel(m_nextScene);
    }
}
