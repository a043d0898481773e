using UnityEngine;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Application;


namespace Assets.Scripts.Spells.SubSpells
{
    /// <summary>
    /// Hits a point along the aim at up to range and casts children there, drawing a ray to it.
    /// </summary>
    public class RemoteCast : SubSpell
    {
        public GameObject rayPrefab;
        public string mecanimTrigger = "Trigger";

        private Animator rayAnimator;
        private LineRenderer rayLine;


        /// <summary>
        /// One ray object is created per spell and reused on every cast.
        /// </summary>
        public override void SpellStart()
        {
            base.SpellStart();

            rayAnimator = rayPrefab.CreateInstance<Animator>();
            rayLine = rayAnimator.gameObject.GetComponent<LineRenderer>();
            rayAnimator.gameObject.transform.parent = GlobalParent.GetSubParent("Remote Cast Rays");

            rayLine.startColor = properties.mainColor;
            rayLine.endColor = properties.mainColor;
        }

		protected override bool CastBegin()
		{
			base.CastBegin();
	
			//The starting position and direction of the attack
			Vector3 position, normal;
	
			//Determine the collision point and direction
			Vector3 direction = Direction;
			RaycastHit hitInfo;
			// Casts twice the range so a hit just past range still gives a surface normal; the
			// point is then clamped to range.
			if (Physics.Raycast(Position, direction, out hitInfo, properties.range * 2, properties.layerMask))
			{
				// At range 10 a hit at 15 places the strike 10 along the hit direction while
				// keeping the hit normal.
				float distance = Mathf.Min(hitInfo.distance, properties.range);
				//We didn't use hitInfo.point because we need a clamp at the max length, and we need a direction for the raycast effects
				position = Position + (hitInfo.point - Position).normalized * distance;
				normal = hitInfo.normal;
			}
			else //Clamp to maxlength and have the raycast effects face upwards
			{
				position = Position + direction * properties.range;
				normal = Vector3.up;
			}
	
			//Move and render the line
			rayLine.transform.position = Position;
			rayLine.SetPosition(0, Position);
			rayLine.SetPosition(1, position);
			rayAnimator.SetTrigger(mecanimTrigger);
	
			// All children start at the same point along the surface normal.
			for (int i = 0; i < properties.childCastCount; i++)
			{
				CastChildSpell(position, normal);
			}
	
			return true;
		}


		protected override object GetEditorPropertyFilter()
		{
			return new
			{	
				properties.range,
				properties.mainColor,
				properties.layerMask,
				properties.childCastCount
			};
		}
	}
}
