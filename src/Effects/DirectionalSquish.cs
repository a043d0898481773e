using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Effects
{
public class DirectionalSquish : HorseBehaviour
{
    //The object that tells the visual which direction to squeeze
    [SerializeField]
    private Transform aimer;

    //The visual mesh
    [SerializeField]
    private Transform visual;

    /// <summary>
    /// Moves and stretches the aimer along axis while the visual keeps its world facing. With scale
    /// 3 and a parent y scale of 1, the aimer shifts 1 unit along axis.
    /// </summary>
    public void SetScale(Vector3 axis, float scale)
    {
        //Once rotation is applied, a pivot point will be lost on the projection, storing it here
        Vector3 previous = visual.forward;
        //Rotate to face the direction
        aimer.forward = axis;
        //Apply rotation to visual
        visual.forward = previous;
        //A precomputation - assuming the visual is 1 long, if full scale is 1 then the visual should be unscaled
        //Up in global space
        float distanceOffset = (scale/ 2f - 0.5f) * transform.localScale.y;
        // The offset keeps one end fixed: scale 1 gives 0, so an unscaled visual stays put.
        aimer.position = transform.position + axis.normalized * distanceOffset;
        aimer.localScale = new Vector3(1, 1, scale); //Scale which way we are aiming
    }
}
}
