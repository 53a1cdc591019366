// Stand-in for the InControl plug-in: TwoAxisInputControl, a stick's two axes read as a Vector2.
using UnityEngine;

namespace InControl
{
    public class TwoAxisInputControl
    {
        public TwoAxisInputControl(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; private set; }
        public float Y { get; private set; }

        public Vector2 Vector
        {
            get { return new Vector2(X, Y); }
        }

        public static implicit operator Vector2(TwoAxisInputControl control)
        {
            return control.Vector;
        }
    }
}
