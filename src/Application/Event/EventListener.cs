namespace Assets.Scripts.Application.Event
{
    /// <summary>
    /// Receives events of type T from EventManager once registered.
    /// </summary>
    public interface EventListener<T> : IEventListener where T : GameEvent
    {
        void HandleEvent(T evt);
    }
}
