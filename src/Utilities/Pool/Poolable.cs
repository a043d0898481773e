using UnityEngine;

namespace Assets.Scripts.Utilities.Pool
{
    /// <summary>
    /// An item of a Pool. IsActive is true while the item is in use; once it turns false the pool
    /// takes the item back.
    /// </summary>
    public interface Poolable
    {
        void Activate();
        void Deactivate();
        bool IsActive();
        Transform GetTransform();
    }
}
