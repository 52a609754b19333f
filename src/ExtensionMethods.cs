using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class ExtensionMethods
{
    /// <summary>
    /// The time of the curve's last key; 0 for a curve with no keys.
    /// </summary>
    public static float Duration(this AnimationCurve curve)
    {
        return curve.length == 0 ? 0f : curve.keys[curve.length - 1].time;
    }

    /// <summary>
    /// The toggle of the group that is on, or null.
    /// </summary>
    public static Toggle GetActive(this ToggleGroup group)
    {
        return group.ActiveToggles().FirstOrDefault();
    }
}
