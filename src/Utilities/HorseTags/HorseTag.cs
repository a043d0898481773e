using UnityEngine;

namespace Assets.Scripts.Utilities.HorseTags
{
    /// <summary>
    /// A tag asset; an object may carry any number of them through CustomTag components.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Horse Tag")]
    public class HorseTag : ScriptableObject
    {
    }
}
