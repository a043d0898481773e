/*
 * Moves a given transform to a random point inside an axis-aligned box. The box is centred at this
 * object's position plus position and sized by size. When the object is selected, the editor gizmo
 * draws the same box.
 */
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [MonoDoc("Shows a bounding box and can give a random location from within it.")]
    public class SetRandomPositionAction : InteractionEvent
    {
        public Vector3 position;
        public Vector3 size = new Vector3(10f, 10f, 10f);

        private Vector3 actualPos;
        
        /// <summary>Displays the bounding box this object will spawn at</summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;

            actualPos = new Vector3(
                transform.position.x + position.x, 
                transform.position.y + position.y, 
                transform.position.z + position.z);

            Gizmos.DrawWireCube(actualPos, size);
        }

        public void SetRandomPosition(GameObject obj)
        {
            SetRandomPosition(obj.transform);
        }

        public void SetRandomPosition(Transform obj)
        {
            InvokeEvent(() =>
            {
                actualPos = transform.position + position;

                // Each axis is drawn separately, half the size either side of the centre: centre
                // (0,0,0) and size (10,10,10) give coordinates from -5 to 5. The box ignores this
                // object's rotation and scale.
                obj.position = new Vector3(
                    Random.Range(actualPos.x - size.x / 2, actualPos.x + size.x / 2),
                    Random.Range(actualPos.y - size.y / 2, actualPos.y + size.y / 2),
                    Random.Range(actualPos.z - size.z / 2, actualPos.z + size.z / 2));
            });
        }
    }
}
