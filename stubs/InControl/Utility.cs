// Stand-in for the InControl plug-in: Utility.TargetIsStandard, whether a control belongs to the standard pad layout.
namespace InControl
{
    public static class Utility
    {
        public static bool TargetIsStandard(InputControlType target)
        {
            return target != InputControlType.None && target != InputControlType.TouchPadButton;
        }
    }
}
