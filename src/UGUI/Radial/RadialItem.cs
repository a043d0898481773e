using UnityEngine;

namespace Assets.Scripts.UGUI.Radial
{
    /// <summary>
    /// Marks an entry of a RadialMenu.
    /// </summary>
    public class RadialItem : MonoBehaviour
    {
    }
}
