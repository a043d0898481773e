/*
 * Puts a clothing article on the triggering object's ClothingManager, then recolors renderers in
 * the callback that receives the created article. Renderers under this action's own object are
 * included along with the article's.
 */
using System.Linq;
using Assets.Scripts.GameCharacter.Clothing;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [MonoDoc("Apply clothing to a slot on a character")]
    public class ApplyClothing : InteractionEvent
    {
        public ClothingArticle articlePrefab;
        public Material materialOverride;
        public Texture2D textureOverride;

        public void Trigger(GameObject cause)
        {
            InvokeEvent(() =>
            {
                ClothingManager clothingManager = cause.GetComponent<ClothingManager>();
                clothingManager.SetClothing(articlePrefab, article =>
                {
                    var renderers = article.GetComponentsInChildren<Renderer>().ToList();
                    renderers.AddRange(GetComponentsInChildren<Renderer>());
                    
                    foreach (var r in renderers)
                    {
                        // The material is swapped before the texture is set, so a texture override
                        // lands on the override material. When both overrides are null, the
                        // renderers are left untouched.
                        if (materialOverride != null)
                            r.material = materialOverride;
                        if (textureOverride != null)
                            r.material.mainTexture = textureOverride;
                    }
                });
            });
        }
    }
}
