/*
 * Gives an object a health slot from its ConsumableResourceManager and decides whether a strike
 * hurts it. Damage checks the strike's character filter, the damage-type filter, the enabled state
 * and invincibility, then calls DirectDamage, which spends health and raises the damaged or killed
 * event. Start links every hitbox under baseObject to this character, and being struck or enabled
 * can grant timed invincibility through PermaTime.
 */
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter.Vitals
{
  [MonoDoc("This component gives objects health and allows them to be damaged and killed.")]
  public class Character : HorseBehaviour, ICharacter
  {
    [Tooltip("Will never be damaged")] public bool invincible;

    [Tooltip("Live invincible, but the Damaged event will will still be called")]
    public bool constantHealth;

    [Tooltip("If the entity is struck, it will be invincible for this amount of time")]
    public Stat invincibilityAfterStruckStat;

    [Tooltip("Team this entity will act as when being struck")]
    public CharacterTeam[] deffensiveTeams;

    public DamageTypeFilter damageFilter;

    [Tooltip("If this is the child of a 'holder' object, the holder should be placed here")]
    public GameObject baseObject;

    public EntityEvents events;

    public ConsumableResource healthResourceId;
    [CompRef] private Stats stats;
    public ResourceSlot Health { get; private set; }
    private StatValue invincibilityAfterStruck;

    public bool Alive
    {
      // Alive only while current health is above zero, so exactly zero counts as dead.
      get { return Health.CurrentAmount > 0f; }
    }

    public bool Dead
    {
      get { return !Alive; }
    }

    public Transform Transform
    {
      get { return transform; }
    }

    public CharacterTeam[] DeffensiveTeams
    {
      get { return deffensiveTeams; }
    }

    public UnityEvent<StrikeInfo> OnDamage
    {
      get { return events.damagedEvents; }
    }

    public UnityEvent<StrikeInfo> OnDeath
    {
      get { return events.killedEvents; }
    }

    protected override void Awake()
    {
      base.Awake();
      // base.Awake must run first because it fills the CompRef stats field used here.
      invincibilityAfterStruck = stats.Get(invincibilityAfterStruckStat);
      Health = GetComponent<ConsumableResourceManager>().GetSlot(healthResourceId);
      SetToMaxHealth();

      // With no holder set, this object itself becomes the root searched for hitboxes in Start.
      if (baseObject == null)
      {
        baseObject = gameObject;
      }
    }

    public void SetToMaxHealth()
    {
      if (Health == null)
      {
        Health = GetComponent<ConsumableResourceManager>().GetSlot(healthResourceId);
      }

      Health.RestoreToMax();
    }

    private void Start()
    {
      // Passing true includes inactive children, so disabled hitboxes are linked too.
      foreach (CharacterHitBox hitBox in baseObject.GetComponentsInChildren<CharacterHitBox>(true))
      {
        hitBox.SetEntity(this);
      }
    }

    public void Heal(int amount)
    {
      Health.AddResource(amount);
    }

    /// <summary>
    /// Returns true only when every check passes and the strike reaches DirectDamage;
    /// CharacterHitBox.Strike hands this result back to its caller.
    /// </summary>
    public bool Damage(StrikeInfo info)
    {
      if (info == null)
      {
        return false;
      }

      if (!info.Filter.Matches(this))
      {
        return false;
      }

      if (!damageFilter.Matches(info.DamageTypes))
      {
        return false;
      }

      if (!enabled)
      {
        return false;
      }

      // An invincible character with constantHealth still takes the strike to report it.
      if ((invincible && !constantHealth) || Dead)
      {
        return false;
      }

      DirectDamage(info);
      return true;
    }

    public void KillSelf()
    {
      // KillSelf goes straight to DirectDamage, so the filter checks in Damage are skipped, while
      // the enabled, dead and invincible checks there still apply; the filter names only this
      // character.
      CharacterFilter filter = new CharacterFilter();
      filter.SpecificCharacters = new[] {this};
      int amount = Mathf.CeilToInt(Health.MaxAmount);
      StrikeInfo strike = new StrikeInfo(gameObject, filter, amount, transform.position, Vector3.up,
        DamageType.GetDefaultType(), 0f, 0f);
      DirectDamage(strike);
    }

    public void DirectDamage(StrikeInfo info)
    {
      if (!enabled)
      {
        return;
      }

      if (Dead)
      {
        return;
      }

      if (!invincible)
      {
        // When the slot accepts the whole damage, the hit is reported as damage and starts
        // post-strike invincibility; otherwise the remaining health is spent and only the killed
        // event fires.
        if (Health.TryUseResource(info.Damage))
        {
          events.damagedEvents.Invoke(info);
          InvincibilityAfterStruck();
        }
        else
        {
          Health.UseResource(Health.CurrentAmount);
          events.killedEvents.Invoke(info);
        }
      }
      else
      {
        if (constantHealth)
        {
          events.damagedEvents.Invoke(info);
        }
      }
    }

    private void InvincibilityAfterStruck()
    {
      // A zero or negative stat turns post-strike invincibility off.
      if (invincibilityAfterStruck <= 0f)
      {
        return;
      }

      invincible = true;

      PermaTime.StartTimer(invincibilityAfterStruck, delegate
      {
        invincible = false;
      });
    }

    private void SpawnInvincibility()
    {
      invincible = true;

      // Spawn invincibility lasts at least 0.2 seconds, so a stat of 0.05 still gives 0.2.
      PermaTime.StartTimer(Mathf.Max(invincibilityAfterStruck, 0.2f),
        delegate { invincible = false; });
    }


    private void OnEnable()
    {
      // Spawn invincibility is granted only once PermaTime is ready, and not if the character is
      // already invincible.
      if (!invincible && PermaTime.Ready)
      {
        SpawnInvincibility();
      }
    }
  }
}
