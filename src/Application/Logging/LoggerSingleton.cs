using System.Collections.Generic;

namespace Assets.Scripts.Application.Logging {
    /// <summary>
    /// Holds the in-game log and passes each new line to the observers. Lines logged inside a
    /// group reach the observers together when the outermost group ends.
    /// </summary>
    public class LoggerSingleton {
        private static LoggerSingleton instance;

        private readonly List<Line> lines = new List<Line>();
        private readonly List<Line> grouped = new List<Line>();
        private readonly List<LoggerObserver> observers = new List<LoggerObserver>();
        private int groupDepth;
        private bool logging;

        public IReadOnlyList<Line> Lines => lines;

        public static LoggerSingleton GetInstance(){
            return instance ?? (instance = new LoggerSingleton());
        }

        public void Log(string msg, LogSeverity severity, string stackTrace, int removePrepending){
            // A message logged while a line is built (e.g. by Config) is dropped, not logged again.
            if (logging){
                return;
            }

            logging = true;
            try{
                Line line = new Line(msg, severity, stackTrace, removePrepending);
                lines.Add(line);
                if (groupDepth > 0){
                    grouped.Add(line);
                } else{
                    Notify(line);
                }
            } finally{
                logging = false;
            }
        }

        public void AddObserver(LoggerObserver observer){
            if (!observers.Contains(observer)){
                observers.Add(observer);
            }
        }

        public void RemoveObserver(LoggerObserver observer){
            observers.Remove(observer);
        }

        public void BeginGroup(){
            groupDepth++;
        }

        public void EndGroup(){
            if (groupDepth == 0 || --groupDepth > 0){
                return;
            }

            Line[] pending = grouped.ToArray();
            grouped.Clear();
            foreach (Line line in pending){
                Notify(line);
            }
        }

        private void Notify(Line line){
            foreach (LoggerObserver observer in observers.ToArray()){
                observer.OnNewLine(line);
            }
        }
    }
}
