// Stand-in for the InControl plug-in: BindingSource, the base of what an action can be bound to (src/InControl/DeviceBindingSource.cs derives from it).
using System;
using System.IO;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract float GetValue(InputDevice inputDevice);
        public abstract bool GetState(InputDevice inputDevice);
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        public abstract bool Equals(BindingSource other);
        public abstract BindingSourceType BindingSourceType { get; }
        internal abstract void Save(BinaryWriter writer);
        internal abstract void Load(BinaryReader reader);
        internal abstract bool IsValid { get; }

        public PlayerAction BoundTo { get; internal set; }
    }
}
