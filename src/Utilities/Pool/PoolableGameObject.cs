using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Utilities.Pool
{
    /// <summary>
    /// Plain GameObject as a pool item: in use while active. Its PoolableComponents are told of
    /// each load and return, and onPoolDeactivate is raised on each return.
    /// </summary>
    public class PoolableGameObject : HorseLibs.HorseBehaviour, Poolable
    {
        public UnityEvent onPoolDeactivate = new UnityEvent();

        public void Activate()
        {
            foreach (PoolableComponent component in GetComponentsInChildren<PoolableComponent>(true))
            {
                component.Activate();
            }
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
            foreach (PoolableComponent component in GetComponentsInChildren<PoolableComponent>(true))
            {
                component.Deactivate();
            }
            onPoolDeactivate.Invoke();
        }

        public bool IsActive()
        {
            return gameObject.activeInHierarchy;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
