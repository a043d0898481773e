using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Application.Logging {
    /// <summary>
    /// The in-game log: keeps the lines the logger hands it and draws each one, with its stack frames as buttons.
    /// </summary>
    public class LoggerGUI : MonoBehaviour, LoggerObserver {
        private readonly List<Line> lines = new List<Line>();

        private void Awake(){
            Logger.AddObserver(this);
        }

        private void OnDestroy(){
            Logger.RemoveObserver(this);
        }

        public void OnNewLine(Line line){
            lines.Add(line);
        }

        private void OnGUI(){
            // By index, since opening a clicked frame may log a new line while drawing.
            for (int i = 0; i < lines.Count; i++){
                lines[i].Draw();
            }
        }
    }
}
