namespace Assets.Scripts.Application.Event
{
    /// <summary>
    /// Untyped handle of an event listener, as stored by EventManager.
    /// </summary>
    public interface IEventListener
    {
    }
}
