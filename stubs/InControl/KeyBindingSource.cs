// Stand-in for the InControl plug-in: KeyBindingSource, a binding to a combination of keyboard keys.
using System.IO;

namespace InControl
{
    public class KeyBindingSource : BindingSource
    {
        public KeyBindingSource(KeyCombo keyCombo)
        {
            Control = keyCombo;
        }

        public KeyCombo Control { get; protected set; }

        public override float GetValue(InputDevice inputDevice)
        {
            return GetState(inputDevice) ? 1f : 0f;
        }

        public override bool GetState(InputDevice inputDevice)
        {
            return Control.IsPressed;
        }

        public override string Name
        {
            get { return Control.ToString(); }
        }

        public override string DeviceName
        {
            get { return "Keyboard"; }
        }

        public override bool Equals(BindingSource other)
        {
            KeyBindingSource keyBindingSource = other as KeyBindingSource;
            return keyBindingSource != null && keyBindingSource.Control.ToString() == Control.ToString();
        }

        public override bool Equals(object other)
        {
            return Equals(other as BindingSource);
        }

        public override int GetHashCode()
        {
            return Control.ToString().GetHashCode();
        }

        public override BindingSourceType BindingSourceType
        {
            get { return BindingSourceType.KeyBindingSource; }
        }

        internal override void Save(BinaryWriter writer)
        {
            Control.Save(writer);
        }

        internal override void Load(BinaryReader reader)
        {
            KeyCombo keyCombo = new KeyCombo();
            keyCombo.Load(reader);
            Control = keyCombo;
        }

        internal override bool IsValid
        {
            get { return true; }
        }
    }
}
