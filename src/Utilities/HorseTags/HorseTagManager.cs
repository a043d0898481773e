using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Utilities.HorseTags
{
    /// <summary>
    /// Registry of the objects that carry each tag, kept by the enabled CustomTags.
    /// </summary>
    public class HorseTagManager
    {
        public static HorseTagManager Instance { get; } = new HorseTagManager();

        // An object is listed once per CustomTag that gives it the tag.
        private readonly Dictionary<HorseTag, List<GameObject>> tagged = new Dictionary<HorseTag, List<GameObject>>();

        public void Register(GameObject go, HorseTag[] tags)
        {
            foreach (HorseTag tag in tags.Where(t => t != null))
            {
                if (!tagged.TryGetValue(tag, out List<GameObject> list)) tagged[tag] = list = new List<GameObject>();
                list.Add(go);
            }
        }

        public void Unregister(GameObject go, HorseTag[] tags)
        {
            foreach (HorseTag tag in tags.Where(t => t != null))
            {
                if (tagged.TryGetValue(tag, out List<GameObject> list)) list.Remove(go);
            }
        }

        public bool ObjectHasTag(GameObject go, HorseTag tag)
        {
            return go != null && tag != null && tagged.TryGetValue(tag, out List<GameObject> list) && list.Contains(go);
        }

        public bool ObjectHasAnyTag(GameObject go, HorseTag[] tags)
        {
            return tags != null && tags.Any(t => ObjectHasTag(go, t));
        }

        /// <summary>
        /// The live objects with the tag.
        /// </summary>
        public IEnumerable<GameObject> Find(HorseTag tag)
        {
            if (tag == null || !tagged.TryGetValue(tag, out List<GameObject> list)) return Enumerable.Empty<GameObject>();
            list.RemoveAll(g => g == null);
            return list.Distinct().ToArray();
        }
    }
}
