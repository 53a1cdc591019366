/*
 * Binds an input action to one control type on whatever device the owning binding is attached to.
 * Values and states are read from that device's control, and display names come from the bound
 * device. Identity, hashing and saved data depend only on the control type.
 */
using System;
using System.IO;
using UnityEngine;


namespace InControl
{
	public class DeviceBindingSource : BindingSource
	{
		internal DeviceBindingSource()
		{
			Control = InputControlType.None;
		}


		public DeviceBindingSource( InputControlType control )
		{
			Control = control;
		}


		public InputControlType Control { get; protected set; }


		public override float GetValue( InputDevice inputDevice )
		{
			if (inputDevice == null)
			{
				return 0.0f;
			}

			return inputDevice.GetControl( Control ).Value;
		}


		public override Boolean GetState( InputDevice inputDevice )
		{
			if (inputDevice == null)
			{
				return false;
			}

			return inputDevice.GetControl( Control ).State;
		}


		public override string Name
		{
			get
			{
				if (BoundTo == null)
				{
					return string.Empty;
				}

				var device = BoundTo.Device;
				var control = device.GetControl( Control );
				// A device without this control returns InputControl.Null, so the enum name is
				// shown instead of a handle.
				if (control == InputControl.Null)
				{
					return Control.ToString();
				}
				else
				{
					return device.GetControl( Control ).Handle;
				}
			}
		}
		
		
		public override string DeviceName
		{
			get
			{
				if (BoundTo == null)
				{
					return string.Empty;
				}
				
				var device = BoundTo.Device;
				if (device == InputDevice.Null)
				{
					return "Controller";
				}
				else
				{
					return device.Name;
				}
			}
		}


		/// <summary>
		/// Only the control type is compared, so two sources for the same control are equal
		/// whatever their device, which matches GetHashCode.
		/// </summary>
		public override bool Equals( BindingSource other )
		{
			if (other == null)
			{
				return false;
			}

			var otherDeviceBindingSource = other as DeviceBindingSource;
			if (otherDeviceBindingSource != null)
			{
				return Control == otherDeviceBindingSource.Control;
			}

			return false;
		}


		public override bool Equals( System.Object other )
		{
			if (other == null)
			{
				return false;
			}

			var otherDeviceBindingSource = other as DeviceBindingSource;
			if (otherDeviceBindingSource != null)
			{
				return Control == otherDeviceBindingSource.Control;
			}

			return false;
		}


		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}


		public override BindingSourceType BindingSourceType
		{
			get { return BindingSourceType.DeviceBindingSource; }
		}


		internal override void Save( BinaryWriter writer )
		{
			// Stored as a 32-bit integer; Load must read the same width for saved data to
			// round-trip.
			writer.Write( (Int32) Control );
		}


		internal override void Load( BinaryReader reader )
		{
			Control = (InputControlType) reader.ReadInt32();
		}


		internal override bool IsValid
		{
			get
			{
				if (BoundTo == null)
				{
					Debug.LogError( "Cannot query property 'IsValid' for unbound BindingSource." );
					return false;
				}
				
				// A control passes if the bound device has it, or if Utility.TargetIsStandard
				// accepts the control type.
				return BoundTo.Device.HasControl( Control ) || Utility.TargetIsStandard( Control );
			}
		}
	}
}
