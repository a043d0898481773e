using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Effects
{
public class RagdollStrikeParticles : HorseBehaviour, EventListener<RagdollEvent>
{
    protected override void Awake()
    {
        base.Awake();
        // The gameObject argument scopes the registration, so only ragdoll events for this object
        // are heard.
        EventManager.RegisterListener(this, gameObject);
    }

    public void HandleEvent(RagdollEvent evt)
    {
        ParticleSystem par = evt.NewBody.GetComponentInChildren<ParticleSystem>();
        //Turn the entire component the opposite direction to the strike
        par.transform.forward = evt.Strike.Direction;
        //Show us the opposite
        Debug.DrawLine(par.transform.position, par.transform.forward * 5, Color.blue, 5);
    }
}
}
