/*
 * Once started, this node fires "Interval" each time the interval passes and fires "End" once the
 * total time passes, then stops. "Start" and "Reset" both zero the counters and start the run.
 * Start only adds a warning when the node is already running. Update advances the run only while
 * started, and both inputs are read on every frame.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.ParadoxNotion.FlowCanvas.Module.Nodes.FlowControllers
{
    [Name("Wait Repeating")]
    [Category("Flow Controllers")]
    [Description("Flows every x time interval for a given time")]
    public class WaitRepeating : FlowControlNode, IUpdatable
    {
        private ValueInput<float> time;
        private float currentTime;

        private ValueInput<float> interval;
        private float currentInterval;

        private FlowOutput timeEnd;
        private FlowOutput intervalEnd;

        private bool started;



        protected override void RegisterPorts()
        {
            AddFlowInput("Start", OnStart);
            AddFlowInput("Reset", OnRestart);

            time                = AddValueInput<float>("Time");
            interval            = AddValueInput<float>("Interval");

            intervalEnd         = AddFlowOutput("Interval");
            timeEnd             = AddFlowOutput("End");
        }

        private void OnStart(Flow flow)
        {
            if (started)
            {
                // The counters still restart after this warning.
                Debug.LogWarning("WaitRepeating node was told to start but is already started. Try using the 'Reset' input instead.");
            }

            currentInterval = 0;
            currentTime     = 0;
            started         = true;
        }

        private void OnRestart(Flow flow)
        {
            // Clearing the flag first keeps OnStart from warning.
            started = false;
            OnStart(flow);
        }

        public void Update()
        {
            if ( ! started )
            {
                return;
            }
            
            // Add delta time
            currentInterval += Time.deltaTime;
            // Both counters advance by the same frame time, so the interval and the end are
            // measured from the same start.
            currentTime     += Time.deltaTime;

            // Fire interval event
            if (currentInterval > interval.value)
            {
                // Any overshoot past the interval is dropped, so the next period is counted from
                // this frame.
                currentInterval = 0;
                // Each firing starts a new Flow rather than continuing the one that started the
                // node.
                intervalEnd.Call(new Flow());
            }

            // Fire the main end event
            if (currentTime > time.value)
            {
                timeEnd.Call(new Flow());
                // The node then stays idle until Start or Reset is called again.
                started = false;
            }
        }
    }
}
