/*
 * Moves a skinned clothing mesh onto the character's skeleton through AddSkinnedMeshTo, which
 * returns a new GameObject. Any CustomTag tags are copied onto that object and a MaterialSharer is
 * added to it. The source instance is destroyed, so the returned object is the one ClothingManager
 * tracks.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Clothing.ArticleTypes
{
    [MonoDoc("Clothing that is applied to a character's entire skeleton, and will animate weighted vertecies with bones. Must use a SkinnedMeshRenderer.")]
    public class SkinnedMeshClothing : ClothingArticle
    {

        public override GameObject ApplyToCharacter(GameObject character, GameObject skeletonRoot)
        {
            var clothing = gameObject.AddSkinnedMeshTo(skeletonRoot.transform);
            // Must be added before re register
            var tag = GetComponentInChildren<CustomTag>();
            if(tag != null)
            {
                var newTag = clothing.AddComponent<CustomTag>();
                newTag.tags = tag.tags;
                newTag.ReRegister();
            }


            clothing.AddComponent<MaterialSharer>();
            
            // Destroy is deferred to the end of the frame, so the tag component read above is
            // still usable in this call.
            Destroy(gameObject);
            return clothing;
        }
    }
}
