/*
 * Holds one log entry's message, severity and parsed stack frames, and draws them with Unity's
 * immediate-mode GUILayout. Frames come either from the stack captured at construction or from a
 * trace string passed in. In both cases the string is split into lines, a number of leading lines
 * is skipped, and only lines that StackFrame.IsParsable accepts become frames. Drawing lists every
 * frame and opens a frame's file when its Draw call returns true.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Application.Logging {
    /// <summary>
    /// A single line to be shown on the user's logger
    /// </summary>
    public class Line {
        /// <summary>
        /// This is read from Config on each construction and sets how many leading lines of the
        /// captured trace are dropped. When the setting fails to parse it is -1, and Skip with a
        /// negative count removes nothing.
        /// </summary>
        private readonly int EXTRA_PREPENDING_FRAMES = Config.GetInt("application/extra_prepending_stack_frames");
        
        private string msg;
        private LogSeverity severity;
        private List<StackFrame> frames;  

        public Line(string msg, LogSeverity severity, bool includeTrace){
            this.msg = msg;
            this.severity = severity;
            // When includeTrace is false, frames stays null and Draw shows "No stacktrace" instead
            // of a list.
            if (includeTrace){
                frames = MakeFrames(StackTraceUtility.ExtractStackTrace(), EXTRA_PREPENDING_FRAMES);
            }
        }

        public Line(string msg, LogSeverity severity, string stackTrace, int removePrepending){
            this.msg = msg;
            this.severity = severity;
            frames = MakeFrames(stackTrace, removePrepending);
        }

        public string GetMessage(){
            return msg;
        }

        public LogSeverity GetSeverity(){
            return severity;
        }

        public void Draw(){
            GUILayout.TextArea(msg);
            GUILayout.Space(10);
            if (frames == null){
                GUILayout.Label("No stacktrace");
                return;
            }

            DrawTrace();
        }

        public void LogToFile(){
        }

        private void DrawTrace(){
            GUILayout.Label("Stacktrace:");
            foreach (StackFrame trace in frames){
                // A frame whose Draw returns true has its file opened in the same GUI pass.
                if (trace.Draw()){
                    trace.OpenFile();
                }
            }
        }

        private List<StackFrame> MakeFrames(string trace, int removePrepending){
            List<StackFrame> frames = new List<StackFrame>();
            // Skip runs before the filter, and splitting on both '\r' and '\n' leaves an empty
            // entry for each CRLF. Those empty entries count toward removePrepending: "a\r\nb"
            // splits into ["a", "", "b"], so skipping 2 drops "a" and the blank.
            string[] usefulLines = trace.Split(new[] { '\r', '\n' }).Skip(removePrepending).ToArray().Where(
                StackFrame.IsParsable).ToArray();
            foreach (string line in usefulLines){
                frames.Add(new StackFrame(line));
            }

            return frames;
        }
    }
}
