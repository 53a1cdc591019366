using UnityEngine;

/// <summary>
/// Tints with the environment's fade-to-floor colour.
/// </summary>
public class ColorTinterEnviro : ColorTinterBase
{
    [SerializeField] float m_tintAmountOverride = -1f;
    
    public override void ReapplyTint()
    {
        //if this tint hasn't been initialised then it hasn't got a material reference
        //  the override will get the material reference and apply it.
        if (GetComponent<Renderer>() && GetComponent<Renderer>().material)
        {
            CheckMaterialProperty();

            Color tint = SystemLevel.GetEnvironment().GetFadeToFloorColour();

            // A negative override keeps the environment colour's alpha.
            if(m_tintAmountOverride >= 0f)
            {
                tint.a = m_tintAmountOverride;
            }

            AddTint(tint);

            UpdateTint(true);
        }
    }

    protected override void OnSpawn()
    {
        // Unlike ReapplyTint, spawning also checks that an environment exists before reading its
        // colour.
        if(enabled && GetComponent<Renderer>() && GetComponent<Renderer>().material && SystemLevel.GetEnvironment() != null)
        {
            CheckMaterialProperty();

            //set the colour
            Color tint = SystemLevel.GetEnvironment().GetFadeToFloorColour();

            if (m_tintAmountOverride >= 0f)
            {
                tint.a = m_tintAmountOverride;
            }

            AddTint(tint);

            UpdateTint(true);
        }
    }
}
