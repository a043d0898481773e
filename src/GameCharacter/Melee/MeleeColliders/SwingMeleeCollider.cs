/*
 * Detects melee hits by sweeping spheres between predefined marker poses of a swing rather than
 * the weapon's live position. StartAttack picks the AttackMap for the requested attack and records
 * the start time. Each GetCollisions call maps the time since then through the map's curve to a
 * marker index, then sphere-casts every line between the markers visited since the last call.
 * AttackMap also draws its marker chain as gizmos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.GameCharacter.Melee.MeleeColliders {
	public class SwingMeleeCollider : MeleeCollider {
		[SerializeField]
		private LayerMask layerMask;
		[SerializeField]
		private AttackMap[] attacks;
		private float startTime;
		private AttackMap swing;
		private int previousIndex;

		public override void StartAttack(MeleeAttackProperties attack) {
			previousIndex = 0;
			startTime = Time.time;
			// An attack without a matching map throws here, before any collision check runs.
			swing = attacks.FirstOrDefault(a => a.Attack == attack);
			if(swing == null)
				throw new ArgumentException("No swing defined for " + attack);
		}

		public override List<MeleeCollision> GetCollisions() {
			float age = Time.time - startTime;
			
			Line[] lines = swing.GetCasts(age, ref previousIndex);

			List<MeleeCollision> collisions = new List<MeleeCollision>();

			foreach (Line line in lines) {
				float distance = line.Direction.magnitude;
				// SphereCastAll keeps every hit along each line, so one collider can appear
				// several times; the reported direction is the line flattened to the horizontal.
				RaycastHit[] hits = Physics.SphereCastAll(line.Start, line.Radius, line.Direction, distance, layerMask);
				Vector3 direction = line.Direction.normalized;
				direction = Vector3.ProjectOnPlane(direction, Vector3.up).normalized;
				foreach (RaycastHit hit in hits)
					collisions.Add(new MeleeCollision(hit, direction));
				Debug.DrawRay(line.Start, line.Direction, Color.blue, 1f);
			}

			return collisions;
		}

		[Serializable]
		public class AttackMap {
			[SerializeField]
			private bool showGizmos;
			[SerializeField]
			private MeleeAttackProperties attack;
			public MeleeAttackProperties Attack { get { return attack; } }
			[SerializeField]
			private Transform markerParent;
			[SerializeField]
			private int divisions;
			[SerializeField]
			private AnimationCurve frameOverTime;
			[SerializeField]
			private float radius;
			[NonSerialized]
			private Transform[] childrenCache;

			public void Draw() {
				if (!showGizmos || markerParent == null) {
					return;
				}
				Line prevLine = default(Line);
				Line[] lines = GetLines();
				for (int i = 0; i < lines.Length; i++) {
					Line line = lines[i];
					Gizmos.color = new Color(0.3f, 0.3f, 1f);
					Gizmos.DrawSphere(line.Start, 0.1f);

					Gizmos.color = Color.blue;
					Gizmos.DrawSphere(line.End, radius);

					Gizmos.color = Color.black;
					Gizmos.DrawLine(line.Start, line.End);
					if (i > 0) {
						Gizmos.color = Color.red;
						Gizmos.DrawLine(prevLine.Start, line.Start);
						Gizmos.DrawLine(prevLine.End, line.End);
					} else if (lines.Length > 1) {
						Gizmos.color = Color.green;
						Gizmos.DrawRay(line.End, (lines[i + 1].End - line.End) * 2f);
					}

					prevLine = line;
				}
            }

			public Line[] GetCasts(float time, ref int previous) {
                Transform[] children = GetChildren();
				if (children.Length < 2) {
					throw new Exception("Not enough children!");
				}
				// The curve maps seconds since the attack started to a marker index; the floored
				// value is clamped so that index + 1 is still a marker.
				int index = Mathf.FloorToInt(frameOverTime.Evaluate(time));
				index = Mathf.Clamp(index, 0, children.Length - 2);

				// Example: with previous 0, a curve value of 2.7, five markers and divisions 3,
				// index is 2, diff is 3 and casts holds 9 lines, three for each pair 0-1, 1-2 and
				// 2-3. The next call starts again at marker 2, so the last pair is swept once
				// more.
				int diff = index - previous + 1;

				Line[] casts = new Line[divisions * diff];
				for (int j = previous; j <= index; j++) {
					Line a = CreateLine(children[j]);
					Line b = CreateLine(children[j + 1]);

					for (int i = 0; i < divisions; i++) {
						// The ratio runs from 0 to 1 inclusive, so the lines link matching points
						// on the two marker segments, from end to end.
						float ratio = (float) i / (divisions - 1);
						Vector3 start = Vector3.Lerp(a.Start, a.End, ratio);
						Vector3 end = Vector3.Lerp(b.Start, b.End, ratio);
						int pos = (j - previous) * divisions + i;
						casts[pos] = new Line(start, end, radius);
					}
				}
				previous = index;
				return casts;
			}

			private Line[] GetLines() {
				Transform[] children = GetChildren();
				Line[] result = new Line[children.Length];
				for (int i = 0; i < children.Length; i++) {
					result[i] = CreateLine(children[i]);
				}
				return result;
			}

			private Line CreateLine(Transform c) {
				// Each marker stands for a segment along its forward axis that reaches
				// localScale.z to either side of its position; the forward end is passed first.
				Vector3 end = c.position + c.forward * c.localScale.z;
				Vector3 start = c.position - c.forward * c.localScale.z;
				return new Line(end, start, radius);
			}

			private Transform[] GetChildren() {
				// Outside play mode the cache is rebuilt when the marker count changes, so gizmos
				// follow edits; during play it is built once and kept.
				if (!UnityEngine.Application.isPlaying && childrenCache != null && childrenCache.Length != markerParent.childCount) {
					childrenCache = null;
				}
				if (childrenCache == null) {
					childrenCache = new Transform[markerParent.childCount];
					for (int i = 0; i < markerParent.childCount; i++) {
						childrenCache[i] = markerParent.GetChild(i);
					}
				}
				return childrenCache;
			}
		}

		private void OnDrawGizmos() {
			foreach (AttackMap swing in attacks) {
				swing.Draw();
			}
		}
	}
}
