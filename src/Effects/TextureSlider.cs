using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    //Provides the effect of a texture sliding along an object
    [MonoDoc("Allows a texture to tile across an object, maintaining its size even as the object is scaled.")]
    public class TextureSlider : HorseBehaviour
    {
        //Scale the tiling
        public Vector2 scaleTiling;
        //Set the texture property we are using
        public string propertyName = "_MainTex";
        //Set the speed that the texture should slide at
        public Vector2 offsetSpeed;

        //Store a cache of the renderer for the texture
        private Renderer textureRenderer;
        //Store the previous tiling
        private Vector2 previousTiling;

        //Calculate our last tiling so we have initial information
        private void Start()
        {
            //Square up the texture initially so it has no weird tiling changes
            previousTiling = transform.lossyScale.MultiplyValues(scaleTiling);
        }

        private void OnEnable()
        {
            if (textureRenderer == null)
            {
                textureRenderer = GetComponent<Renderer>();
            }

            //Reset slider
            textureRenderer.material.SetTextureOffset(propertyName, Vector2.zero);
        }

        //Slide texture overtime
        private void Update()
        {
            //Calculate new tiling
            Vector2 newTiling = transform.lossyScale.MultiplyValues(scaleTiling);
            //Get a value that compensates for tiling changes
            Vector2 tilingCompensation = previousTiling - newTiling;
            //Apply new tiling
            textureRenderer.material.SetTextureScale(propertyName, newTiling);
            //Step through the tiling
            previousTiling = newTiling;

            //Center to middle of texture
            tilingCompensation *= 0.5f;

            //Calculate the speed of the current offset
            Vector2 delta = textureRenderer.material.GetTextureOffset(propertyName);
            // Speed is in texture units per second.
            delta += offsetSpeed * Time.deltaTime;
            textureRenderer.material.SetTextureOffset(propertyName, delta + tilingCompensation);
        }
    }
}
