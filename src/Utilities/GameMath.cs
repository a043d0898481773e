/*
 * Stateless math helpers for gameplay geometry: circle intersection, projectile launch velocity,
 * flat yaw angles, reflection, quaternion log, exp, squad and slerp, an ease curve, point to
 * segment distance, range mapping, closest points between lines, and plane projection. Most
 * methods stand alone. GetSquadIntermediate builds on the conjugate, log and exp helpers, and
 * GetQuatSquad chains three Slerp calls. ClosestPointsOnTwoLines clamps the output of
 * ClosestPointsOnTwoRays with ConstraintPointAlongLine, and ProjectPointOnPlane combines
 * SignedDistancePlanePoint with SetVectorLength.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
	public static class GameMath
	{
		#region Circles

		/// <summary>
		/// Intersects a circle of the given radius centred on the origin with a circle of radius
		/// arcDistance centred on point. It returns null when the circles are too far apart or one
		/// lies inside the other.
		/// </summary>
		public static Vector2[] GetCircleIntersections(float radius, Vector2 point, float arcDistance)
		{
			float constantA = point.x;
			float constantB = point.y;

			float distance = Sqrt(Sq(constantA) + Sq(constantB));

			//If distance is bigger than radius plus arcDistance, return null.
			if (distance > radius + arcDistance)
			{
				return null;
			}

			//If distance is lower than radius subtracted by arcDistance return null.
			else if (distance < Abs(radius - arcDistance))
			{
				return null;
			}

			// rquad is the distance from the origin, along the line to point, to the midpoint of
			// the shared chord, and a is half the chord length. For radius 5, point (6,0) and
			// arcDistance 5: rquad = (25 - 25 + 36) / 12 = 3 and a = sqrt(25 - 9) = 4, giving the
			// points (3,-4) and (3,4).
			float rquad   = (Sq(radius) - Sq(arcDistance) + Sq(distance)) / (2 * distance);
			float a       = Sqrt(Sq(radius) - Sq(rquad));
			float xcenter = (rquad * constantA) / distance;
			float ycenter = (rquad * constantB) / distance;
			// The two results lie a to either side of the chord midpoint, at right angles to the
			// centre line. Touching circles give a = 0, so both points are the same.
			float px      = xcenter + (a * constantB) / distance;
			float py      = ycenter - (a * constantA) / distance;
			float px2     = xcenter - (a * constantB) / distance;
			float py2     = ycenter + (a * constantA) / distance;

			var pVector  = new Vector2(px, py);
			var p2Vector = new Vector2(px2, py2);

			return new[] {pVector, p2Vector};
		}

		#endregion

		#region Multiply

		/// <summary>
		/// Component-wise product, the same as Vector3.Scale. from is a struct copy, so the
		/// caller's vector is unchanged.
		/// </summary>
		[PublicAPI]
		public static Vector3 MultiplyAxis(Vector3 from, Vector3 other)
		{
			from.x *= other.x;
			from.y *= other.y;
			from.z *= other.z;
			return from;
		}

		#endregion

		#region Projection

		/// <summary>
		/// Returns a launch velocity toward to at an elevation angle given in degrees, sized from
		/// the magnitude of Physics.gravity. From the origin to (10,0,0) at 45 degrees with gravity
		/// 9.81, direction becomes (10,10,0) and the speed is sqrt(10 * 9.81 / 1), about 9.9.
		/// </summary>
		public static Vector3 CalculateTrajectoryVector(Vector3 from, Vector3 to, float angle)
		{
			Vector3 direction = to - from;
			float   h         = direction.y;
			direction.y = 0;
			float distance = direction.magnitude;
			float a        = angle * Mathf.Deg2Rad;
			// Tilting the flattened direction up by distance * tan(angle) makes the normalized
			// result point at the launch elevation.
			direction.y = distance * Mathf.Tan(a);
			// The horizontal distance is adjusted by the target's height divided by tan(angle)
			// before it enters the range formula below.
			distance   += h / Mathf.Tan(a);

			// Calculate velocity
			distance = Mathf.Abs(distance); // Just so backwoards shots still work.
			// Solves the level-ground range formula R = v² sin(2a) / g for v. Angles near 0 or 90
			// degrees make sin(2a) close to zero and the speed very large.
			float velocity = Mathf.Sqrt(distance * Physics.gravity.magnitude / Mathf.Sin(2 * a));
			return velocity * direction.normalized;
		}

		public static float FlatAngleToPosition(Vector3 from, Vector3 to)
		{
			// Measures the yaw of the vector pointing from to toward from.
			return FlatVectorToAngle(from - to);
		}

		public static float FlatVectorToAngle(Vector3 v)
		{
			// Returns degrees in the range -270 to 90. (0,0,-1) gives 0, (1,0,0) gives -90 and
			// (0,0,1) gives -180, and y is ignored.
			return -Mathf.Atan2(v.z, v.x) * Mathf.Rad2Deg - 90;
		}

		/// <summary>
		/// Returns flipped forward vector on limited 2D plane
		/// </summary>
		/// <param name="forward"></param>
		/// <param name="normal"></param>
		/// <returns></returns>
		[PublicAPI]
		public static Vector3 Reflect(Vector3 forward, Vector3 normal)
		{
			// Rotating 180 degrees about the normal and then negating flips only the component
			// along the normal, which mirrors forward across the plane. For example, (1,-1,0) with
			// normal (0,1,0) becomes (1,1,0).
			return Quaternion.AngleAxis(180, normal.normalized) * forward * -1;
		}

		#endregion

		#region Angles

		public static float Angle(Vector3 from, Vector3 to)
		{
			// Returns radians, not degrees. The clamp keeps rounding from pushing the dot product
			// just past ±1, where Acos would return NaN. A zero vector normalizes to zero, so it
			// gives π/2.
			return Mathf.Acos(Mathf.Clamp(Vector3.Dot(from.normalized, to.normalized), -1, 1));
		}

		#endregion

		#region Utility

		private static float Sq(float val)
		{
			// Uses Mathf.Pow, not val * val, to square the value.
			return Mathf.Pow(val, 2);
		}

		private static float Sqrt(float val)
		{
			return Mathf.Sqrt(val);
		}

		private static float Abs(float val)
		{
			return Mathf.Abs(val);
		}

		#endregion

		#region Quaternions

		/// <summary>
		/// Calculates the length of a <see cref="Quaternion"/>, using the term "length" with its mathematical meaning.
		/// This length is the norm of the <see cref="Quaternion"/>, so that for quaternion <c>q</c>, <c>Norm(q)</c>
		/// equals the square root of <c>Dot(q, q)</c>.
		/// </summary>
		/// <param name="q">The <see cref="Quaternion"/> whose length is requested.</param>
		/// <returns>
		/// The length of the <see cref="Quaternion"/>. If this length is outside the range of a floating point
		/// number, the result is <see cref="float.PositiveInfinity"/>.
		/// </returns>
		public static float GetQuatLength(Quaternion q)
		{
			return Mathf.Sqrt((q.x * q.x) + (q.y * q.y) + (q.z * q.z) + (q.w * q.w));
		}

		/// <summary>
		/// Returns the conjugate of a <see cref="Quaternion"/>, which has its imaginary part negated.
		/// </summary>
		/// <param name="q">The <see cref="Quaternion"/> to conjugate.</param>
		/// <returns>The conjugated quaternion.</returns>
		public static Quaternion GetQuatConjugate(Quaternion q)
		{
			// For a unit quaternion the conjugate is also its inverse, and GetSquadIntermediate
			// relies on this.
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		/// <summary>
		/// Gets the natural logarithm of the given <see cref="Quaternion"/> over the complex field.
		/// If the given <see cref="Quaternion"/> has norm <c>1.0f</c>, its natural logarithm will lie purely on
		/// the unit sphere defined in the complex field, and can be described by <c>theta</c> and the unit axis
		/// <c>r</c>, such that <c>q = (cos(theta), r * sin(theta))</c>. The geometric representation of this logarithm
		/// is a great circle connecting the given quaternion to the identity quaternion in the complex plane.
		/// </summary>
		/// <remarks>
		/// Since quaternions are unit length, you may see <c>Quaternions</c> described in the form <c>q = e^(a * r)</c>,
		/// where <c>r</c> is a unit axis representing the imaginary part of the quaternion, and <c>e^(a)</c> is the
		/// real part. The same could be written <c>q = cos(a) + r * sin(a)</c>, under Euler's formula.
		/// <para/>
		/// As you can see, the natural logarithm of a <see cref="Quaternion"/> is simply the representation of a
		/// quaternion in the above format.
		/// </remarks>
		/// <param name="q">The <see cref="Quaternion"/> whose logarithm should be taken.</param>
		/// <returns>The natural logarithm of the <see cref="Quaternion"/>.</returns>
		public static Quaternion GetQuatLog(Quaternion q)
		{
			// w is always zeroed. x, y and z are scaled by theta / sin(theta) only when |w| < 1
			// and sin(theta) is not tiny; otherwise they are returned unscaled. A 90 degree turn
			// about Y, (0,0.7071,0,0.7071), gives theta = π/4, coefficient 1.1107 and result
			// (0,0.7854,0,0).
			var retval = q;
			retval.w = 0;

			// Acos needs an input in [-1,1]. With w exactly ±1 the axis part is kept as it is.
			if (Mathf.Abs(q.w) < 1.0f)
			{
				float theta = Mathf.Acos(q.w);
				float denom = Mathf.Sin(theta);

				if (Mathf.Abs(denom) > 0.0001)
				{
					float coeff = theta / denom;
					retval.x = q.x * coeff;
					retval.y = q.y * coeff;
					retval.z = q.z * coeff;
				}
			}

			return retval;
		}

		/// <summary>
		/// Computes the natural exponential of the given quaternion.
		/// </summary>
		/// <param name="q">The quaternion to exponentiate.</param>
		/// <returns>The exponential of the given quaternion.</returns>
		public static Quaternion GetQuatExp(Quaternion q)
		{
			var retval = q;
			// The input w is ignored; theta is the length of the vector part. This reverses
			// GetQuatLog: (0,0.7854,0,0) gives w = cos(π/4) = 0.7071 and y = 0.7854 * (0.7071 /
			// 0.7854) = 0.7071.
			float theta = Mathf.Sqrt((q.x * q.x) + (q.y * q.y) + (q.z * q.z));
			float sin = Mathf.Sin(theta);

			retval.w = Mathf.Cos(theta);

			// When sin(theta) is near zero, x, y and z are copied unscaled. For small theta,
			// sin(theta)/theta is close to 1, so the copy is close to the scaled value.
			if (Mathf.Abs(sin) > 0.0001)
			{
				float coeff = sin / theta;
				retval.x = coeff * q.x;
				retval.y = coeff * q.y;
				retval.z = coeff * q.z;
			}

			return retval;
		}

		/// <summary>
		/// Gets the spherical quadratic interpolation between the two given quaternions.
		/// Slerp is performed between control points <c>t=0</c> and <c>t=1</c>, while SQuad
		/// handles interpolation around corner boundaries.
		/// <para/>
		/// Given a set of control points, p(x), p(x+n), p(x+n+1), ..., p(x+n+m), it is seen that the corner control point
		/// is defined by an internal control point, [a(x+n-1), p(x+n), a(x+n)]. This function defines the quaternion
		/// rotation through t=[0.0..1.0] from p(x+n) to p(x+n+1), taking into account the corner formed and maintaining
		/// C1 continuity using a(x+n-1) and a(x+n) internal control points.
		/// </summary>
		/// <param name="t"></param>
		/// <param name="q0"></param>
		/// <param name="q1"></param>
		/// <param name="a0"></param>
		/// <param name="a1"></param>
		/// <returns></returns>
		public static Quaternion GetQuatSquad(float t, Quaternion q0, Quaternion q1, Quaternion a0, Quaternion a1)
		{
			// c = 2t(1 - t) is 0 at t = 0 and at t = 1, so the curve passes exactly through q0 and
			// q1. It peaks at 0.5 when t = 0.5, where the pull toward the a0 to a1 path is
			// strongest.
			float c = 2 * t * (1 - t);
			Quaternion r = Slerp(q0, q1, t);
			Quaternion i = Slerp(a0, a1, t);

			return Slerp(r, i, c);
		}

		public static Quaternion GetSquadIntermediate(Quaternion q0, Quaternion q1, Quaternion q2)
		{
			// The conjugate stands in for the inverse, so q1 must be unit length. qa and qb are
			// the logs of q0 and q2 relative to q1.
			Quaternion qinv = GetQuatConjugate(q1);
			Quaternion qa = GetQuatLog(qinv * q0);
			Quaternion qb = GetQuatLog(qinv * q2);
			// The control point is q1 * exp(-(qa + qb) / 4). The w terms are always zero, because
			// GetQuatLog zeroes w.
			var qaqb = new Quaternion(-0.25f * (qa.x + qb.x), -0.25f * (qa.y + qb.y), -0.25f * (qa.z + qb.z),
			                          -0.25f * (qa.w + qb.w));
			return q1 * GetQuatExp(qaqb);
		}

		public static float Ease(float t, float k1, float k2)
		{
			// The curve accelerates along a sine until k1, moves at constant speed until k2, then
			// decelerates along a sine. avgSpeed is the raw distance reached at t = 1, so dividing
			// by it maps t = 1 to exactly 1. With k1 = 0.25 and k2 = 0.75, avgSpeed is about
			// 0.818, and t = 0.5 gives 0.409 / 0.818 = 0.5.
			float avgSpeed = k1 * 2 / Mathf.PI + k2 - k1 + (1.0f - k2) * 2 / Mathf.PI;

			float dist;
			if (t < k1)
				dist = k1 * (2 / Mathf.PI) * (Mathf.Sin(t / k1 * Mathf.PI / 2 - Mathf.PI / 2) + 1);
			else if (t < k2)
				dist = 2 * k1 / Mathf.PI + t - k1;
			else
				dist = 2 * k1 / Mathf.PI + k2 - k1 + (1.0f - k2) * (2 / Mathf.PI) *
				       Mathf.Sin((t - k2) / (1 - k2) * Mathf.PI / 2);

			return dist / avgSpeed;
		}

		#endregion

		#region Slerp

		//Slerps from one rotation to another by percent (0 - 1), shortest path possible.
		public static Quaternion Slerp(Quaternion p, Quaternion q, float t)
		{
			Quaternion r;

			float cos = Quaternion.Dot(p, q);

			// q and -q represent the same rotation. Flipping q when the dot product is negative
			// keeps the interpolation on the shorter arc.
			if (cos < 0.0f)
			{
				q = new Quaternion(-q.x, -q.y, -q.z, -q.w);
				cos = -cos;
			}

			if (1.0f + cos > 0.00001)
			{
				float beta, alpha;
				// When the quaternions are nearly equal, sin(theta) approaches zero, so plain
				// linear weights replace the sine ratio.
				if (1.0f - cos > 0.00001)
				{
					float theta = Mathf.Acos(cos);
					float recipSine = 1.0f / Mathf.Sin(theta);
					// Example: from identity to a 90 degree turn about Y at t = 0.5, theta = π/4
					// and both weights are sin(π/8) * 1.4142, about 0.5412. The result is
					// (0,0.3827,0,0.9239), a 45 degree turn.
					beta  = Mathf.Sin((1.0f - t) * theta) * recipSine;
					alpha = Mathf.Sin(t * theta) * recipSine;
				}
				else
				{
					beta  = 1.0f - t;
					alpha = t;
				}

				r.x = (beta * p.x) + (alpha * q.x);
				r.y = (beta * p.y) + (alpha * q.y);
				r.z = (beta * p.z) + (alpha * q.z);
				r.w = (beta * p.w) + (alpha * q.w);
			}
			else
			{
				float beta  = Mathf.Sin((1.0f - t) * Mathf.PI * 0.5f);
				float alpha = Mathf.Sin(t             * Mathf.PI * 0.5f);

				r.x = (beta * p.x) - (alpha * p.y);
				r.y = (beta * p.y) + (alpha * p.x);
				r.z = (beta * p.z) - (alpha * p.w);
				r.w = (beta * p.w) + (alpha * p.z);
			}

			return r;
		}

		#endregion

		#region Nearest Point

		/// <summary>
		/// Get minimum distance between line segment (linePointA, linePointB) and point
		/// </summary>
		/// <param name="linePointA">Start of line segment</param>
		/// <param name="linePointB">End of line segment</param>
		/// <param name="point">point</param>
		/// <returns>Minimum distance between the line segment and point</returns>
		public static float MinDistToLine(Vector3 linePointA, Vector3 linePointB, Vector3 point)
		{
			// distSq is the squared length of the segment. A segment shorter than about 0.03 units
			// is treated as the single point A.
			float distSq = (linePointB - linePointA).sqrMagnitude;

			//Early out to avoid infinite line.
			if (Mathf.Abs(distSq) < 0.001)
			{
				return Vector3.Distance(point, linePointA);
			}

			// dot is the projection parameter along AB, where 0 is A and 1 is B. For A (0,0,0), B
			// (10,0,0) and point (4,3,0): dot = 40 / 100 = 0.4, the projection is (4,0,0) and the
			// distance is 3.
			float dot = Vector3.Dot(point - linePointA, linePointB - linePointA) / distSq;

			//Early out to avoid point behind line.
			if (dot < 0)
			{
				return Vector3.Distance(point, linePointA);
			}

			//Early out to avoid point past the second line point.
			if (dot > 1)
			{
				return Vector3.Distance(point, linePointB);
			}

			Vector3 projection = linePointA + (dot * (linePointB - linePointA));
			return Vector3.Distance(point, projection);
		}

		#endregion

		#region Map

		/// <summary>
		/// Maps from one range into another using extensions.
		/// Ex: "Slider_Value".Map(0, 100, -2, 2) = -2 if slider is at 0, 0 if slider is at 50, 2 if slider at 100.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="fromSource"></param>
		/// <param name="toSource"></param>
		/// <param name="fromTarget"></param>
		/// <param name="toTarget"></param>
		/// <returns></returns>
		public static float Map(this int value, float fromSource, float toSource, float fromTarget, float toTarget)
		{
			// Converts the int to float and uses the float overload, so the result can be
			// fractional.
			return Map((float)value, fromSource, toSource, fromTarget, toTarget);
		}

		/// <summary>
		/// Maps from one range into another using extensions.
		/// Ex: "Slider_Value".Map(0, 100, -2, 2) = -2 if slider is at 0, 0 if slider is at 50, 2 if slider at 100.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="fromSource"></param>
		/// <param name="toSource"></param>
		/// <param name="fromTarget"></param>
		/// <param name="toTarget"></param>
		/// <returns></returns>
		public static float Map(this float value, float fromSource, float toSource, float fromTarget, float toTarget)
		{
			// The result is not clamped, so values outside the source range extrapolate: 150
			// mapped from 0..100 to -2..2 gives 4.
			return (value - fromSource) / (toSource - fromSource) * (toTarget - fromTarget) + fromTarget;
		}

		#endregion

		#region Line/Vector Math

		/// <summary>
		/// Treats each lineVec as a segment running from its linePoint to linePoint + lineVec. It
		/// returns false, with both outputs zero, when the directions are parallel. Each point is
		/// clamped onto its own segment separately.
		/// </summary>
		public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2,
		                                           Vector3      linePoint1,        Vector3 lineVec1,
		                                           Vector3      linePoint2,        Vector3 lineVec2)
		{
			// From http://wiki.unity3d.com/index.php/3d_Math_functions
			if (ClosestPointsOnTwoRays(out closestPointLine1, out closestPointLine2, linePoint1, lineVec1, linePoint2,
                                       lineVec2) == false)
			{
				return false;
			}

			// Make sure that the initial points are within range
			Vector3 constraint1 = ConstraintPointAlongLine(linePoint1, lineVec1, closestPointLine1);
			Vector3 constraint2 = ConstraintPointAlongLine(linePoint2, lineVec2, closestPointLine2);

			closestPointLine1 = constraint1;
			closestPointLine2 = constraint2;

			return true;
		}

		/// <summary>
		/// Assumes point already lies on the line and compares only lengths. With linePoint at the
		/// origin and lineVec (2,0,0), the point (5,0,0) becomes (2,0,0), (-1,0,0) becomes the
		/// origin, and (1,0,0) stays as it is.
		/// </summary>
		public static Vector3 ConstraintPointAlongLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
		{
			Vector3 vectorToPoint = point - linePoint;
			if (Vector3.Dot(lineVec, vectorToPoint) > 0)
			{
				if (vectorToPoint.sqrMagnitude > lineVec.sqrMagnitude)
				{
					point = linePoint + lineVec;
				}
			}
			else
			{
				point = linePoint;
			}

			return point;
		}

		public static bool ClosestPointsOnTwoRays(out Vector3 closestPointLine1, out Vector3 closestPointLine2,
		                                          Vector3      linePoint1,        Vector3 lineVec1,
		                                          Vector3      linePoint2,        Vector3 lineVec2)
		{
			closestPointLine1 = Vector3.zero;
			closestPointLine2 = Vector3.zero;

			float a = Vector3.Dot(lineVec1, lineVec1);
			float b = Vector3.Dot(lineVec1, lineVec2);
			float e = Vector3.Dot(lineVec2, lineVec2);

			// d = ae - b² is zero when the directions are parallel or either one is zero, so the
			// solve below is skipped.
			float d = (a * e) - (b * b);

			//lines are not parallel
			if (d != 0.0f)
			{
				Vector3 r = linePoint1 - linePoint2;
				float   c = Vector3.Dot(lineVec1, r);
				float   f = Vector3.Dot(lineVec2, r);

				float s = ((b * f) - (c * e)) / d;
				float t = ((a * f) - (c * b)) / d;

				closestPointLine1 = linePoint1 + (lineVec1 * s);
				closestPointLine2 = linePoint2 + (lineVec2 * t);

				return true;
			}

			return false;
		}

		public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
		{
			// The dot product is a true distance only for a unit-length normal. SetVectorLength
			// normalizes the normal before moving the point. With normal (0,1,0) and plane point
			// (0,2,0), the point (3,5,1) moves by -3 to (3,2,1).
			float distance = SignedDistancePlanePoint(planeNormal, planePoint, point);
			distance *= -1;
			Vector3 translationVector = SetVectorLength(planeNormal, distance);

			return point + translationVector;
		}

		public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 vector)
		{
			// Removes the part of vector along planeNormal; the normal must be unit length for the
			// result to lie exactly in the plane.
			return vector - (Vector3.Dot(vector, planeNormal) * planeNormal);
		}

		public static float SignedDistancePlanePoint(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
		{
			return Vector3.Dot(planeNormal, point - planePoint);
		}

		public static Vector3 SetVectorLength(Vector3 vector, float size)
		{
			// Vector3.Normalize returns zero for a very short vector, so the result is then zero
			// whatever size is.
			return Vector3.Normalize(vector) * size;
		}

		#endregion
	}
}
