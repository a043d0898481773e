namespace Assets.Scripts.Application.Logging {
    /// <summary>
    /// Receives the lines of the in-game log, such as an on-screen console.
    /// </summary>
    public interface LoggerObserver {
        void OnNewLine(Line line);
    }
}
