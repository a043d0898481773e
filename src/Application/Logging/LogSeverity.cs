namespace Assets.Scripts.Application.Logging {
    /// <summary>
    /// Severity of a logged line; Unity's LogType is mapped onto it.
    /// </summary>
    public enum LogSeverity {
        INFO,
        WARNING,
        ERROR
    }
}
