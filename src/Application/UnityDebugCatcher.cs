/*
 * Subscribes to Unity's logMessageReceived event and forwards each message to LoggerSingleton,
 * prefixed with "> " and mapped to a severity, together with Unity's stack trace string. Errors
 * and exceptions become ERROR, warnings become WARNING, and plain logs become INFO. Asserts and
 * any other log types are dropped. The handler added in Awake is removed in OnDestroy so the
 * static event stops calling into a destroyed component.
 */
using Assets.Scripts.Application.Logging;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Application {
    /// <summary>
    /// Used to catch any unity debug output.
    /// </summary>
    [MonoDoc("Used for logging. Creates a callback to get unity debug output and displayer it in the custom logger.")]
    public class UnityDebugCatcher : HorseBehaviour {

        private LoggerSingleton logger; 

        protected override void Awake(){
            this.logger = LoggerSingleton.GetInstance();
            UnityEngine.Application.logMessageReceived += Callback;
        }

        private void OnDestroy(){
            UnityEngine.Application.logMessageReceived -= Callback;
        }


        private void Callback(string condition, string stack, LogType logType)
        {
            // The "> " prefix marks messages that came through Unity's log. For example,
            // Debug.Log("hit") arrives here as "> hit".
            string msg = "> " + condition;
            LogSeverity severity;
            switch (logType){
                case LogType.Error:
                    severity = LogSeverity.ERROR;
                    break;
                case LogType.Warning:
                    severity = LogSeverity.WARNING;
                    break;
                case LogType.Log:
                    severity = LogSeverity.INFO;
                    break;
                case LogType.Exception:
                    severity = LogSeverity.ERROR;
                    break;
                // ignore asserts
                case LogType.Assert:
                    return;
                default:
                    return;
            }
            // The last argument is 0, so no leading lines of Unity's trace are asked to be
            // removed.
            logger.Log(msg, severity, stack, 0);
        }
    }
}
