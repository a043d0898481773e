/*
 * Non-generic base for pools, letting callers load or activate pooled game objects and read the
 * prefab without knowing the pooled component type.
 */
using UnityEngine;

namespace Assets.Scripts.Pools
{
    public abstract class GenericObjectPool : HorseLibs.HorseBehaviour
    {
        public abstract GameObject LoadGameObject();

        public abstract GameObject LoadGameObject(Vector3 position, bool active, Vector3 direction);

        public abstract GameObject Prefab { get; }

        public abstract void ActivateObject(GameObject target);
    }
}
