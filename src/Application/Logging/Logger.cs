/*
 * A static facade over logging. Info, Warning and Error pass the message straight to Unity's Debug
 * log at the matching level, and the includeTrace flag is not used by any of them. Observer and
 * group calls go to the shared LoggerSingleton, which is fetched once when this type is first
 * used. Messages reach that singleton only indirectly, for example through UnityDebugCatcher
 * listening to Unity's log output.
 */
using UnityEngine;

namespace Assets.Scripts.Application.Logging {
    public static class Logger {
        private static LoggerSingleton loggerSingleton = LoggerSingleton.GetInstance();

        public static void Info(object msg, bool includeTrace){
            Debug.Log(msg);
        }

        public static void Warning(object msg, bool includeTrace){
            Debug.LogWarning(msg);
        }

        public static void Error(object msg, bool includeTrace){
            Debug.LogError(msg);
        }

        public static void Info(object msg){
            Debug.Log(msg);
        }

        public static void Warning(object msg){
            Debug.LogWarning(msg);
        }

        public static void Error(object msg){
            Debug.LogError(msg);
        }

        public static void AddObserver(LoggerObserver observer){
            loggerSingleton.AddObserver(observer);
        }

        public static void RemoveObserver(LoggerObserver observer){
            loggerSingleton.RemoveObserver(observer);
        }

        public static void BeginGroup(){
            loggerSingleton.BeginGroup();
        }

        public static void EndGroup(){
            loggerSingleton.EndGroup();
        }
    }
}
