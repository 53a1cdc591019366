/*
 * Plain text menu button whose label comes from its item data. An optional flash effect on the
 * same object is restarted on each state change with the base item's normal, disabled, selected or
 * action colour and size. The action flash is held for the action wait time before returning to
 * the selected look.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class MenuItemTextButton : MenuTextMenuItem
{
	// values
	private MenuFlashEffect m_flashEffect;


	// MenuItem overrides
	public override void Initialise(GameObject messageObject, MenuTextMenuItemData data, int playerId)
	{
		base.Initialise( messageObject, data, playerId );

		// Looked up here rather than in Start so it is ready for the first flash below; it may be
		// absent, which is why every use is null-checked.
		m_flashEffect = GetComponent<MenuFlashEffect>();

		var textMesh = GetComponent<TextMesh>();
		// The label is written from the data before the first flash starts.
		textMesh.text = data.m_text;
		
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColor, m_textSize );
        }
	}

    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);

        if (m_flashEffect != null)
        {
            if (enabled)
            {
                m_flashEffect.EndFlash();
                m_flashEffect.StartFlash(m_textColor, m_textSize);
            }
            else
            {
                m_flashEffect.EndFlash();
                m_flashEffect.StartFlash(m_textColorDisabled, m_textSize);
            }
        }
    }

    public override void OnSelect( bool instant )
	{
		// change flags
		base.OnSelect( instant );

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorSelected, m_textSizeSelected );
        }
	}

	public override void OnDeselect()
    {
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColor, m_textSize );
        }

        base.OnDeselect();
    }

	public override void OnAction( eController controllerId )
	{
		// change flags
        base.OnAction(controllerId);
		
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorAction, m_textSizeSelected );
        }
        
		// delay the response to the action
        StartCoroutine(CoroutineOnAction());
	}

	// monobehaviour
	private void Start()
    {
		base.Start();
	}
	
	private void Update()
	{
		base.Update();
	}

    // coroutines
    private IEnumerator CoroutineOnAction()
    {
		// After the action wait time the flash goes back to the selected colour and size, not the
		// normal ones.
		yield return Wait.WaitForTime( this, m_actionWaitTime, false );

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorSelected, m_textSizeSelected );
		}
    }
}
