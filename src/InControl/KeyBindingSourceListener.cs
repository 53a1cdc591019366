/*
 * Listens for a keyboard binding in three phases. It waits until no keys are held, captures the
 * first key combo pressed, and returns a KeyBindingSource once that combo is released.
 */
using UnityEngine;


namespace InControl
{
	public class KeyBindingSourceListener : BindingSourceListener
	{
		KeyCombo detectFound;
		int detectPhase;

		
		public void Reset()
		{
			detectFound.Clear();
			detectPhase = 0;
		}


		public BindingSource Listen( BindingListenOptions listenOptions, InputDevice device )
		{
			if (!listenOptions.IncludeKeys)
			{
				return null;
			}

			if (detectFound.Count > 0 && !detectFound.IsPressed && detectPhase == 2)
			{
				var bindingSource = new KeyBindingSource( detectFound );
				Reset();
				return bindingSource;
			}

			var listenCombo = KeyCombo.Detect( listenOptions.IncludeModifiersAsFirstClassKeys );
			if (listenCombo.Count > 0)
			{
				if (detectPhase == 1)
				{
					// Only the first combo seen after the idle phase is kept; later presses in
					// phase 2 do not replace it.
					detectFound = listenCombo;
					detectPhase = 2;
				}
			}
			else
			{
				if (detectPhase == 0)
				{
					detectPhase = 1;
				}
			}

			return null;
		}
	}
}
