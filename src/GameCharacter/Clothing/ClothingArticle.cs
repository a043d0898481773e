using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Clothing
{
    /// <summary>
    /// Subclasses decide how an instantiated article is attached; the returned object is what
    /// ClothingManager tracks and later destroys.
    /// </summary>
    public abstract class ClothingArticle : HorseBehaviour
    {
        [Tooltip("What slot this article of clothing will fill. A character can only have each slot occupied by one article at a time.")]
        public ClothingType type;

        /// <summary>
        /// Applies this clothing to the given character. Returns the new clothing's gameobject
        /// </summary>
        public abstract GameObject ApplyToCharacter(GameObject character, GameObject skeletonRoot);
    }
}
