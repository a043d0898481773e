using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.Application.Event
{
    [MonoDoc("Manages the event system. See XML docs for more details.")]
    public class EventManager : HorseBehaviour
    {
        #region Static

        /// <summary>
        /// Fish a registered listener by the contextFilter filter they provided and, if the cast is successful, call method OnEvent(T evt) on the subject.
        /// </summary>
        /// <typeparam name="T">The specific type of GameEvent to broadcast.</typeparam>
        /// <param name="evt">The specific GameEvent to broadcast.</param>
        public static void Trigger<T>(T evt) where T : GameEvent
        {
            PrivateTrigger(evt, null, null, false);
        }
        
        public static void Trigger<T>(T evt, IEventListener dontCallSelf) where T : GameEvent
        {
            PrivateTrigger(evt, null, dontCallSelf, false);
        }

        /// <summary>
        /// Fish a registered listener by the contextFilter filter they provided and, if the cast is successful, call method OnEvent(T evt) on the subject.
        /// </summary>
        /// <typeparam name="T">The specific type of GameEvent to broadcast.</typeparam>
        /// <param name="evt">The specific GameEvent to broadcast.</param>
        /// <param name="context">The contextFilter of the event, any other light weight object.</param>
        public static void Trigger<T>(T evt, object context) where T : GameEvent
        {
            if ( context == null )
            {
                Logger.Info("Trigger provided a null context - too many events may be called");
            }

            PrivateTrigger(evt, context, null, false);
        }

        /// <summary>
        /// Fish a registered listener by the contextFilter filter they provided and, if the cast is successful, call method OnEvent(T evt) on the subject.
        /// </summary>
        /// <typeparam name="T">The specific type of GameEvent to broadcast.</typeparam>
        /// <param name="evt">The specific GameEvent to broadcast.</param>
        /// <param name="context">The contextFilter of the event, any other light weight object.</param>
        /// <param name="dontCallSelf">Prevent any EventListener with the equal instance from being called.</param>
        public static void Trigger<T>(T evt, object context, IEventListener dontCallSelf) where T : GameEvent
        {
            if ( context == null )
            {
                Logger.Info("Trigger provided a null context - too many events may be called");
            }

            PrivateTrigger(evt, context, dontCallSelf, false);
        }

        public static void TriggerReflective(GameEvent evt, object context)
        {
            PrivateTrigger(evt, context, null, true);
        }

        /// <summary>
        /// Fish a registered listener by the contextFilter filter they provided and, if the cast is successful, call method OnEvent(T evt) on the subject.
        /// </summary>
        /// <typeparam name="T">The specific type of GameEvent to broadcast.</typeparam>
        /// <param name="evt">The specific GameEvent to broadcast.</param>
        /// <param name="context">The contextFilter of the event, any other light weight object.</param>
        /// <param name="dontCallSelf">Prevent any EventListener with the equal instance from being called.</param>
        /// <param name="reflectiveTrigger">Trigger using reflection</param>
        private static void PrivateTrigger<T>(T evt, object context, IEventListener dontCallSelf, bool reflectiveTrigger) where T : GameEvent
        {
            EnsureContains(evt.GetType());

            DebugMessage("Got Event Trigger: " + evt + " on context: " + context);

            // Iterates over a copy so that a handler can register or unregister listeners during
            // the broadcast without breaking the enumeration.
            foreach (Listener listener in new List<Listener>(eventListenerByType[evt.GetType()]))
            {
                // Compares by reference. When dontCallSelf is null, only listeners whose Subject
                // is null are skipped.
                if (listener.Subject == dontCallSelf)
                {
                    continue;
                }

                if (!CheckContextMatch(listener.Contexts, context))
                {
                    continue;
                }

                if (reflectiveTrigger)
                {
                    ReflectiveTrigger(listener.Subject, evt);
                    continue;
                }

                // T is the static type at the call site. When it is a base type of the runtime
                // event, a subject that implements only EventListener of the derived type fails
                // this cast and is logged as an error.
                var typeSafeListener = listener.Subject as EventListener<T>;

                if (typeSafeListener == null)
                {
                    // Subjects registered through RegisterListenerReflective implement
                    // EventListener<GameEvent> and are handled through this fallback.
                    var genericListener = listener.Subject as EventListener<GameEvent>;
                    if (genericListener != null)
                    {
                        genericListener.HandleEvent(evt);
                        continue;
                    }
                }

                if (typeSafeListener == null)
                {
                    Logger.Error("Unable to cast " + listener.Subject.GetType() + " to event EventListener<" + typeof (T) + ">");
                    continue;
                }

                DebugMessage("\tTriggering on " + typeSafeListener);

                typeSafeListener.HandleEvent(evt);
            }
        }

        private static void ReflectiveTrigger(IEventListener subject, GameEvent evt)
        {
            // Looks for a public HandleEvent overload whose single parameter is exactly the
            // event's runtime type.
            var methodInfo = subject.GetType().GetMethod("HandleEvent", new Type[] { evt.GetType() });
            if(methodInfo == null)
            {
                Debug.LogError("Unable to find handling method for " + evt.GetType().Name + " in " + subject.GetType().Name);
                return;
            }

            methodInfo.Invoke(subject, new[]{evt});
        }

        /// <summary>
        /// The listener map exists from the start, so listeners may register before this wakes.
        /// It is cleared when the manager is destroyed, e.g. with its scene.
        /// </summary>
        protected override void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            eventListenerByType.Clear();
        }

        /// <summary>
        /// An empty contexts list accepts every event, including events with a null context. A
        /// non-empty list rejects a null context.
        /// </summary>
        private static bool CheckContextMatch(List<object> contexts, object target)
        {
            //If context is empty assume it accepts everything
            if (contexts.Count < 1)
            {
                return true;
            }

            if(target == null)
                return false;

            return contexts.Contains(target);
        }

        /// <summary>
        /// Register the subject parameter as a listener for the event by type.
        /// </summary>
        /// <typeparam name="T">The specific type of event you wish to listen for.</typeparam>
        /// <param name="subject">The GameObject (it must be a type of EventListener) you wish to receive events for.</param>
        public static void RegisterListener<T>(EventListener<T> subject) where T : GameEvent
        {
            PrivateRegisterListener(subject, null);
        }

        /// <summary>
        /// Register the subject parameter as a listener for the event by type and context.
        /// </summary>
        /// <typeparam name="T">The specific type of event you wish to listen for.</typeparam>
        /// <param name="subject">The GameObject (it must be a type of EventListener) you wish to receive events for.</param>
        /// <param name="context">The specific context you wish to filter events by.</param>
        public static void RegisterListener<T>(EventListener<T> subject, object context) where T : GameEvent
        {
            if (context == null)
            {
                Logger.Warning("EventListener provided a null context - too many events may be listened for");
            }

            PrivateRegisterListener(subject, context);
        }

        /// <summary>
        /// typeName must resolve through Type.GetType, so types outside the calling assembly or
        /// mscorlib need an assembly-qualified name.
        /// </summary>
        public static void RegisterListenerReflective(EventListener<GameEvent> subject, string typeName, object context)
        {
            var type = Type.GetType(typeName);
            if( type == null || !typeof(GameEvent).IsAssignableFrom(type))
            {
                Logger.Error("Type '" + typeName + " is not a GameEvent!");
                return;
            }

            EnsureContains(type);
            RegisterListenerType(type, subject, context);
        }

        private static void PrivateRegisterListener<T>(EventListener<T> subject, object context) where T : GameEvent
        {
            DebugMessage("Registering listener " + subject + " with context: " + context);
           
            EnsureContains(typeof (T));
            RegisterListenerType(typeof(T),subject,context);
        }

        /// <summary>
        /// A subject is stored at most once per event type. Registering it again only adds the new
        /// context, and a null context on re-registration leaves the existing filter unchanged.
        /// </summary>
        private static void RegisterListenerType(Type type, IEventListener subject, object context)
        {
            var listeners = eventListenerByType[type];
            foreach (var listener in listeners.Where(listener => listener.Subject == subject))
            {
                if (context != null && !listener.Contexts.Contains(context))
                {
                    listener.Contexts.Add(context);
                }
                
                return;
            }

            var contexts = new List<object>();
            if (context != null)
            {
                contexts.Add(context);
            }

            listeners.Add(new Listener(subject, contexts));
        }

        /// <summary>
        /// An event type that was never registered or triggered has nothing to remove. All contexts
        /// of the subject are removed together.
        /// </summary>
        public static void UnregisterListener<T>(EventListener<T> subject) where T : GameEvent
        {
            DebugMessage("Removing listener: " + subject);

            eventListenerByType.TryGetValue(typeof(T), out List<Listener> listeners);
            if(listeners == null)
            {
                return;
            }

            foreach (Listener listener in listeners)
            {
                if (listener.Subject == subject)
                {
                    // Safe inside the foreach only because the loop breaks immediately after the
                    // removal.
                    listeners.Remove(listener);
                    break;
                }
            }
        }

        private static void EnsureContains(Type type)
        {
            if (eventListenerByType.ContainsKey(type) == false)
            {
                eventListenerByType.Add(type, new List<Listener>());
            }
        }

        private static void DebugMessage(string message)
        {
            // instance is set in Awake; before that nothing is printed.
            if ( instance != null && instance.debug )
            {
                Logger.Info("Event Manager: " + message);
            }
        }

        #endregion Static

        #region Instance

        private static Dictionary<Type, List<Listener>> eventListenerByType = new Dictionary<Type, List<Listener>>();
        private static EventManager instance;

        public bool debug = false;

        #endregion Instance
    }
}
