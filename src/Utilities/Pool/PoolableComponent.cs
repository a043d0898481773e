namespace Assets.Scripts.Utilities.Pool
{
    /// <summary>
    /// Component told by its PoolableGameObject when the object is taken from or returned to the
    /// pool.
    /// </summary>
    public interface PoolableComponent
    {
        void Activate();
        void Deactivate();
    }
}
