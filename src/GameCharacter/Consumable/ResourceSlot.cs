using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.Environment.Spawning.SpawnSystems.Waves;
using Assets.Scripts.StatLoading;
using System;
using Tutorials;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Consumable
{
    [Serializable]
    public class ResourceSlot
    {
        // ReSharper disable once InconsistentNaming

        [Header("Stats")]
        public ConsumableResource resource;

        public bool infinite;
        // ReSharper disable InconsistentNaming
        public Stat startingAmountStat, maxAmountStat;
        // ReSharper restore InconsistentNaming

        public StatValue StartingAmount { get; private set; }

        public StatValue MaxAmount
        {
            get; private set;
        }

        [Header("Regeneration")]
        public bool enableRegeneration;

        public Stat regenerationDelayStat;

        public Stat regenerationSpeedStat;

        private bool started;

        public StatValue RegenerationDelay { get; private set; }

        public StatValue RegenerationSpeed
        {
            get; private set;
        }

        private float currentAmount;
        private float timeOfLastUse;

        /// <summary>
        /// How much of the resource there is currently
        /// </summary>
        public float CurrentAmount
        {
            get { return currentAmount; }
            private set
            {
                // OnChange fires only for changes above 0.0001, with the new value, before the
                // field is updated.
                if (Math.Abs(currentAmount - value) > .0001)
                {
                    OnChange(value);
                }
                currentAmount = value;
            }
        }
        /// <summary>
        /// MaxAmount of zero gives infinity or NaN here.
        /// </summary>
        public float CurrentAmountNormalized { get { return CurrentAmount / MaxAmount; } }

        /// <summary>
        /// Invoked when resource's value changes.
        /// </summary>
        public event Action<float> OnChange = f => { };

        /// <summary>
        /// Invoked when resource's value is added to.
        /// </summary>
        public event Action<float> OnAdded = f => { };

        /// <summary>
        /// Invoked when this resource slot fails to get what it needed. This could happen from failed Use() or not enough of a resource. Can be used to alert player to use of empty resource.
        /// </summary>
        public event Action OnFailed;

        /// <summary>
        /// Loads relevant stats. If forceReset is true, the resource slot will reset as if new and will reload the resource. (Resources are always reloaded on first enable)
        /// </summary>
        public void StartResource(Stats stats, bool forceReset = false)
        {
            if (started && !forceReset)
                return;
            started = true;

            StartingAmount = stats.Get(startingAmountStat, false);
            MaxAmount = stats.Get(maxAmountStat, false);
            RegenerationDelay = stats.Get(regenerationDelayStat, silent: true);
            RegenerationSpeed = stats.Get(regenerationSpeedStat, silent: true);
            // Set through the field so loading does not raise OnChange.
            currentAmount = StartingAmount;
        }

        /// <summary>
        /// Updates resources. This should be called in the character update
        /// </summary>
        public void UpdateResource()
        {
            // Resource does not regenerate
            if (!enableRegeneration)
                return;

            // Still in delay
            if ((Time.time - timeOfLastUse) < RegenerationDelay)
            {
                return;
            }

            // Restore amount
            if (CurrentAmount < MaxAmount)
            {
                var delta = Time.deltaTime * RegenerationSpeed;

                // Watch waveSpawner for wave checking
                if(!WaveSpawner.WaveActive && !Tutorial.InTutorial)
                {
                    // Outside an active wave and outside the tutorial, regeneration runs ten times
                    // faster, e.g. speed 2 gives 20 per second.
                    delta *= 10;
                }

                CurrentAmount = Mathf.MoveTowards(CurrentAmount, MaxAmount, delta);
            }

           

        }

        /// <summary>
        /// Try to use the resource - Use resource if it is ready
        /// </summary>
        public bool TryUseResource(float amount)
        {
            if (!ReadyToUseResource(amount, true))
                return false;

            UseResource(amount);

            return true;
        }

        /// <summary>
        /// Fails resource, calling OnFailed
        /// </summary>
        public void Fail()
        {
            OnFailed?.Invoke();
        }

        /// <summary>
        /// Checks if there is enough of the resource to use this amount of it
        /// </summary>
        public bool ReadyToUseResource(float amount, bool alert)
        {
            if (infinite) return true;


            // Strictly greater than zero: using exactly what remains fails, so 10 held cannot pay
            // a cost of 10.
            var ready = (CurrentAmount - amount) > 0;

            if (!ready && alert)
            {
                Fail();
            }
            return ready;
        }

        /// <summary>
        /// Call this function to "use" up the resource. No checks are made
        /// </summary>
        public void UseResource(float amount)
        {
            // Infinite slots never drain but still record the use, so regeneration delay still
            // restarts.
            if (!infinite)
                CurrentAmount -= amount;
            timeOfLastUse = Time.time;
        }

        /// <summary>
        /// Add to resource slot
        /// </summary>
        public void AddResource(float amount)
        {
            // OnAdded is skipped for tiny amounts and when already near max, but is raised with
            // the full requested amount even if the clamp below keeps less.
            if(OnAdded != null && 
                amount > 0.01f && 
                Math.Abs(CurrentAmount - MaxAmount) > 0.01f)
            {
                OnAdded(amount);
            }
            CurrentAmount += amount;
            // Caps the total at MaxAmount; OnChange may fire twice, once for the raw sum and once
            // for the clamp.
            CurrentAmount = Mathf.Min(CurrentAmount, MaxAmount);
        }

        /// <summary>
        /// Trigger immediate start of regeneration
        /// </summary>
        public void RegenNow()
        {
            timeOfLastUse = 0;
        }

        /// <summary>
        /// Fills resources back to full
        /// </summary>
        public void RestoreToMax()
        {
            AddResource(MaxAmount);
        }
    }
}
