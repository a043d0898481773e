/*
 * Links a character and a territory both ways. The first TerritoryResident in the target or its
 * children registers the territory, then the territory records the target as a resident.
 */
using Assets.Scripts.Environment.Territories;
using Assets.Scripts.Environment.Territories.Character;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Territories
{
  [Category("Character/Territory")]
  public class RegisterTerritory : CallableActionNode<GameObject, Territory>
  {
    public override void Invoke(GameObject target, Territory territory)
    {
      target.GetComponentInChildren<TerritoryResident>().Register(territory);
      territory.RegisterResident(target);
    }
  }
}
