using UnityEngine;

namespace Assets.Scripts.Utilities.HorseTags
{
    public static class HorseTagExtensions
    {
        /// <summary>
        /// False for a null tag.
        /// </summary>
        public static bool HasHorseTag(this GameObject go, HorseTag tag)
        {
            return HorseTagManager.Instance.ObjectHasTag(go, tag);
        }

        /// <summary>
        /// True when the object has any of the tags.
        /// </summary>
        public static bool HasHorseTag(this GameObject go, HorseTag[] tags)
        {
            return HorseTagManager.Instance.ObjectHasAnyTag(go, tags);
        }
    }
}
