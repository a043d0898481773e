/*
 * Attaches a clothing object by reparenting it under the mount transform that the character's
 * ClothingMountList gives for this article's type. Its optional physics-bone root is reparented
 * under the list's physicsMountPoint. The instance keeps its own GameObject and returns it, so
 * ClothingManager tracks and later destroys this same object.
 */
using Assets.Scripts.Inspector;
using UnityEngine;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.GameCharacter.Clothing.ArticleTypes
{
    [MonoDoc("Clothing that is applied by adding it as a child to one of the character's bones. Should use a standard mesh renderer.")]
    public class MountedClothing : ClothingArticle
    {
        [Tooltip("Place all physics bones (joints) of an article here. When applied to a character, physics bones will be parented to a specific organizing transform.")]
        public Transform physicsBones;
        

        public override GameObject ApplyToCharacter(GameObject character, GameObject root)
        {
            var mountList = character.GetComponent<ClothingMountList>();

            // Find the parent object to mount to
            var parent = mountList.GetMountPoint(type);
            var physicsParent = mountList.physicsMountPoint;
            
            // GetMountPoint throws if no mount matches the type, so the character needs an entry
            // for every slot it wears.
            SetParent(transform, parent);


            if (physicsBones)
            {
                SetParent(physicsBones, physicsParent);
            }

            return gameObject;
        }

        void SetParent(Transform child, Transform parent)
        {
            // Restoring the local position and rotation keeps the prefab's authored offset
            // relative to the new parent, instead of the world pose that a plain parent change
            // preserves.
            var rot = child.localRotation;
            var pos = child.localPosition;
            child.parent = parent;
            child.localPosition = pos;
            child.localRotation = rot;
        }



        
    }
}
