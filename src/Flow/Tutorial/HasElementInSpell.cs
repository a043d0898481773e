/*
 * True when any spell in the current profile names the element's elementName as its primary or
 * secondary element; a profile with no spells yields false.
 */
using System.Linq;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;

namespace Assets.Scripts.Flow.Tutorial
{
  [Category("Tutorial/Profile")]
  public class HasElementInSpell : PureFunctionNode<bool, Element>
  {
    public override bool Invoke(Element element)
    {
      return PlayerProfileManager.Instance.CurrentProfile.Spells.Any(
        spell => spell.PrimaryElement == element.elementName || spell.SecondaryElement == element.elementName
      );
    }
  }
}
