using Assets.Scripts.Effects.Atomizer.ParticleEffects;
using Assets.Scripts.HorseLibs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Effects.Atomizer
{
    /// <summary>
    /// Shows atoms as particles of its (world space) particle system: they hang for holdTime, then
    /// each chained stage moves them in turn. The effect destroys itself when the chain ends.
    /// </summary>
    public class AtomizerEffect : HorseBehaviour
    {
        public float holdTime;

        private readonly List<VacuumWarp> chain = new List<VacuumWarp>();
        private ParticleSystem particles;

        /// <summary>
        /// Resets the chain and hides the effect until it is played.
        /// </summary>
        public void Initialize()
        {
            particles = GetComponentInChildren<ParticleSystem>(true);
            chain.Clear();
            gameObject.SetActive(false);
        }

        public AtomizerEffect Chain(VacuumWarp next)
        {
            chain.Add(next);
            return this;
        }

        public void Play(List<Vector3> atoms, Action onDone)
        {
            gameObject.SetActive(true);
            StartCoroutine(Run(atoms, onDone));
        }

        private IEnumerator Run(List<Vector3> atoms, Action onDone)
        {
            Show(atoms);
            yield return new WaitForSeconds(holdTime);
            foreach (VacuumWarp stage in chain)
            {
                while (stage.Step(atoms, Time.deltaTime))
                {
                    Show(atoms);
                    yield return null;
                }
            }

            atoms.Clear();
            Show(atoms);
            onDone?.Invoke();
            Destroy(gameObject);
        }

        // Each atom is re-emitted where it now is.
        private void Show(List<Vector3> atoms)
        {
            if (particles == null)
            {
                return;
            }

            particles.Clear();
            foreach (Vector3 atom in atoms)
            {
                particles.Emit(new ParticleSystem.EmitParams { position = atom }, 1);
            }
        }
    }
}
