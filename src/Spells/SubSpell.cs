using UnityEngine;
using System;
using Assets.Scripts.Inspector;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.Spells.Tuples;

using System.Linq;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameCharacter;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Pool;
using Assets.Scripts.GameCamera;
using System.Runtime.CompilerServices;

#pragma warning disable 0067 // Event is never used.

namespace Assets.Scripts.Spells
{
	[CreateAssetMenu(menuName = "Data/Magic/Sub Spell")]
	[MonoDoc("Defines the actual scripted behavior of a spell.")]
	public abstract class SubSpell : ScriptableObject
	{
			
		public GenericSpellProperties properties;
		
		public SubSpellDependencies Dependencies { get; set; }
		public bool ExpensiveEffects { get; set; }
		public CharacterFilter OffensiveFilter { get; set; }

		public CanStrikeAction CanStrikeObject { protected get; set; }
		public SetChildTargetOverridesAction SetChildTargetOverrides { protected get; set; }
		public CastChildAction CastChildSpell { protected get; set; }
		public Action FailSpell { protected get; set; }

		private bool casting = false;
		private bool beginning = false;

		private Transform currentAutoAimTarget = null;
		private Quaternion currentAimOffset = Quaternion.identity;

		public event Action<StrikeInfo, ICharacter> OnStrike;


		protected AudioSource beginAudio = null;

		protected Func<Vector3> PositionGet { get; private set; }
		protected Func<Vector3> DirectionGet { get; private set; }

		private bool positionDirty = false;
		private bool directionDirty = false;
		private Vector3 positionCache;
		private Vector3 directionCache;

		protected Vector3 Position
		{
			get
			{ 
				if (positionDirty)
				{
					positionCache = PositionGet();
					positionDirty = false;
				}
				return positionCache;
			}
		}
		protected Vector3 Direction
		{
			get
			{
				if (directionDirty)
				{
					directionCache = DirectionGet();
					directionDirty = false;
				}
				return AffectAim(Position, directionCache); 
			}
		}
		protected Vector3 RawDirection
		{
			get
			{
				if (directionDirty)
				{
					directionCache = DirectionGet();
					directionDirty = false;
				}
				return directionCache;
			}
		}

		protected Vector3 StartPosition;

		protected bool Destroyed { get; private set; }

		public GameObject[] TargetOverrides { get; set; }

		public virtual void SpellStart() { }

		public bool CastBegin(Func<Vector3> position, Func<Vector3> direction)
		{
			StartPosition = position();

			PositionGet = position;
			DirectionGet = direction;
			positionDirty = true;
			directionDirty = true;

			return CastBegin();
		}

		protected virtual bool CastBegin()
		{
			casting = true;
			beginning = true;
			beginAudio = properties.castBeginAudio.Use3DWithSurrogate(Position);

			return true;
		}

		public virtual void CastContinue()
		{
			beginning = false;

			if (beginAudio && beginAudio.isPlaying) beginAudio.transform.position = Position;
		}

		public virtual void CastEnd()
		{
			beginning = false;
			casting = false;
			TargetOverrides = null;
		}

		public virtual void Cleanup()
		{
			PositionGet = null;
			DirectionGet = null;
			TargetOverrides = null;
		}

		public virtual void Destroy()
		{
			Destroyed = true;

			PositionGet = null;
			DirectionGet = null;
			TargetOverrides = null;

			Destroy(this);
		}

		public bool IsActive()
		{
			return casting;
		}

		public void LateUpdate()
		{
			positionDirty = true;
			directionDirty = true;
		}

		protected void SubSpellStrikeEntity(Collider victim, Vector3 position, Vector3 direction, float damageMultiplier = 1.0f)
		{
			if (victim == null) return;

			var hitBox = victim.gameObject.GetComponent<CharacterHitBox>();
			if (hitBox == null) return;

			float distanceMultiplier;			
			float distanceToStart = (position - StartPosition).magnitude;
			distanceMultiplier = properties.DamageOverDistance.Evaluate(distanceToStart);

			int damage = Mathf.RoundToInt(properties.damage * damageMultiplier * distanceMultiplier);
			StrikeInfo info = new StrikeInfo(Dependencies.Character, OffensiveFilter, damage, position, direction, properties.damageTypes, properties.knockback, properties.stun);

			hitBox.Strike(info);
			OnStrike.Fire(info, hitBox.GetEntity());
		}

		private Vector3 AffectAim(Vector3 position, Vector3 direction)
		{
			if (!beginning) return AffectAimContinue(position, direction);
			else return AffectAimBegin(position, direction);
		}

		protected void ResetAiming()
		{
			beginning = true;
		}

		private Vector3 AffectAimBegin(Vector3 position, Vector3 direction)
		{
			if (properties.accuracyAngle.sqrMagnitude > 0.01f)
			{
				currentAimOffset = QuaternionUtilities.RandomInCone(properties.accuracyAngle);
				direction = Quaternion.LookRotation(direction) * currentAimOffset * Vector3.forward;
			}

			if (!properties.autoAim) return direction;

			Collider target = ExtraPhysics.FindClosest(position, properties.autoAimRadius, properties.autoAimMask).FirstOrDefault(c => CanStrikeObject(c));
			if (target != null)
			{
				currentAutoAimTarget = target.transform;
				return (currentAutoAimTarget.position - position).normalized;
			}
			currentAutoAimTarget = null;
			return direction;
		}

		private Vector3 AffectAimContinue(Vector3 position, Vector3 direction)
		{
			if (properties.accuracyAngle.sqrMagnitude > 0.01f)
			{
				direction = Quaternion.LookRotation(direction) * currentAimOffset * Vector3.forward;
			}

			if (!properties.autoAim || currentAutoAimTarget == null)
			{
				return direction;
			}
			else return (currentAutoAimTarget.position - position).normalized;
		}

		protected int EstimatePoolSize(float maxLifetime)
		{
			if (maxLifetime < 0.01f)
			{
				Debug.LogWarning($"{name} Has an extremely low estimated lifetime. This may result in a very large pool.");
			}
			if (properties.cooldown < 0.01f)
			{
				Debug.LogWarning($"{name} Has an extremely low cooldown. This may result in a very large pool.");
			}
			if (properties.poolSizeMultiplier < 0.1f)
			{
				Debug.LogWarning($"{name} Has an extremely low poolSizeMultiplier. This may result in an empty pol.");
			}

			return Mathf.RoundToInt(Mathf.Ceil(maxLifetime / properties.cooldown) * properties.poolSizeMultiplier);
		}



		#region Editor

		protected abstract object GetEditorPropertyFilter();
		protected virtual object GetPrimaryEditorPropertyFilter()
		{
			return new { };
		}
		protected virtual object GetSecondaryEditorPropertyFilter()
		{
			return new { };
		}

#if UNITY_EDITOR
		[Button("Save", SelfConditional = "UnityEditor.EditorUtility.IsDirty(target)")]
		private void SaveAsset()
		{
			UnityEditor.EditorUtility.SetDirty(this);
			UnityEditor.AssetDatabase.SaveAssets();
		}
#endif

		#endregion

		public delegate bool CanStrikeAction(Collider victim);
		public delegate void SetChildTargetOverridesAction(params GameObject[] overrides);
		public delegate void CastChildAction(Vector3 position, Vector3 direction);
	}
}
