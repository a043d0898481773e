using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Effects.Atomizer.ParticleEffects
{
    /// <summary>
    /// Atomizer stage that pulls every atom to vacuumPoint at moveSpeed. EarlyCallback fires once,
    /// earlyTime seconds before the last atom arrives (at the latest on arrival).
    /// </summary>
    public class VacuumWarp : ScriptableObject
    {
        [NonSerialized] public Vector3 vacuumPoint;
        public float moveSpeed;
        public float earlyTime;
        public Action EarlyCallback;

        /// <summary>
        /// Moves the atoms one step; false once all have arrived.
        /// </summary>
        public bool Step(List<Vector3> atoms, float deltaTime)
        {
            float farthest = 0;
            for (int i = 0; i < atoms.Count; i++)
            {
                atoms[i] = Vector3.MoveTowards(atoms[i], vacuumPoint, moveSpeed * deltaTime);
                farthest = Mathf.Max(farthest, Vector3.Distance(atoms[i], vacuumPoint));
            }

            if (EarlyCallback != null && farthest <= earlyTime * moveSpeed)
            {
                Action callback = EarlyCallback;
                EarlyCallback = null;
                callback();
            }

            return farthest > 0;
        }
    }
}
