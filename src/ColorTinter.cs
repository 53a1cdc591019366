/*
 * Tints this object's material on spawn and on reapply. A named colour from Colours is used when
 * one exists. Otherwise the manual colour is used, but only if its alpha is above zero. Each path
 * adds the tint and then calls UpdateTint(true).
 */
using UnityEngine;

public class ColorTinter : ColorTinterBase
{
    //VARIABLES
    [SerializeField] eColour m_tint = eColour.None;
    /// <summary>
    /// A negative value leaves the named colour's alpha as is. A value of 0 or more replaces it.
    /// </summary>
    [SerializeField] float m_tintAmountOverride = -1f;
    [SerializeField] Color m_tintManual = ColorTinterBase.COLOR_NOALPHA;
    
    //FUNCTIONS
    public override void ReapplyTint()
    {
        // Call the base class function :)
        base.ReapplyTint();

        if (CheckMaterialProperty())
        {
            if(Colours.HasColour(m_tint))
            {
                Color tint = Colours.GetColour(m_tint);

                if(m_tintAmountOverride >= 0f)
                {
                    tint.a = m_tintAmountOverride;
                }

                AddTint(tint);

                UpdateTint(true);
            }
            else if (m_tintManual.a > 0f)
            {
                // The manual colour keeps its own alpha; the override does not apply to it.
                AddTint(m_tintManual);

                UpdateTint(true);
            }
        }   
    }

    protected override void OnSpawn()
    {
        // Unlike ReapplyTint, this does nothing while the component is disabled and does not call
        // the base method.
        if(enabled && CheckMaterialProperty())
        {
            //set the colour
            if(Colours.HasColour(m_tint))
            {
                Color tint = Colours.GetColour(m_tint);

                if(m_tintAmountOverride >= 0f)
                {
                    tint.a = m_tintAmountOverride;
                }
            
                AddTint(tint);

                UpdateTint(true);
            }
            else if (m_tintManual.a > 0f)
            {
                AddTint(m_tintManual);

                UpdateTint(true);
            }
        }
    }
}
