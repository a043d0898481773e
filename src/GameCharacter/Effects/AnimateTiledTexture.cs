/*
 * Plays a spritesheet by stepping the material's main texture offset through a columns-by-rows
 * grid at framesPerSecond. Without scriptControl, Start launches the UpdateTiling coroutine, which
 * loops forever. With scriptControl, the object starts inactive and only Play shows it, running
 * once or looping. Start also scales the texture to one cell, and flipping can negate either axis.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects
{
    [MonoDoc("Animates a texture-based spritesheet")]
    public class AnimateTiledTexture : HorseBehaviour
    {
        public int columns = 2;
        public int rows = 2;
        public float framesPerSecond = 10;

        [Tooltip("Texture will not play until called by a script")]
        public bool scriptControl;

        public Vector2 flipping = Vector2.one;

        private bool loop;
        private int index = 0;
        private Renderer textureRenderer;

        // Use this for initialization
        void Start()
        {
            textureRenderer = GetComponent<Renderer>();

            if (!scriptControl)
            {
                StartCoroutine(UpdateTiling());
            }
            else
            {
                index--;
                gameObject.SetActive(false);
            }

            // The scale is one cell: 2 columns and 2 rows give (0.5, 0.5), and a flipping
            // component of -1 mirrors that axis.
            Vector2 size = new Vector2(1f / columns * flipping.x, 1f / rows * flipping.y);
            GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);
        }

        IEnumerator UpdateTiling()
        {
            while (true)
            {
                if (index >= rows * columns)
                {
                    // Looping resets to the first frame.
                    index = 0;

                    // A script-driven one-shot ends here: after the last frame the object hides
                    // and the coroutine stops.
                    if (scriptControl && !loop)
                    {
                        gameObject.SetActive(false);
                        yield break;
                    }
                }

                //split into x and y indexes
                Vector2 offset = new Vector2((float)index / columns - index / columns, //x index
                    (index / columns) / (float)rows); //y index

                // With 2 columns and 2 rows, index 3 gives x = 1.5 - 1 = 0.5 (column 1) and y = 1
                // / 2 = 0.5 (row 1), so the offset rises by one row every columns frames.
                textureRenderer.material.SetTextureOffset("_MainTex", offset);

                index++;
                yield return new WaitForSeconds(1f / framesPerSecond);
            }
        }

        public void Play(bool loopPlay)
        {
            // Ignored unless scriptControl is set, so an autoplaying sheet is not restarted this
            // way.
            if (!scriptControl)
                return;

            index = 0;
            // The object is activated before the coroutine is started, because Unity cannot start
            // a coroutine on an inactive object.
            gameObject.SetActive(true);
            loop = loopPlay;
            // A playback still running is stopped, so only one coroutine advances the frames.
            StopAllCoroutines();
            StartCoroutine(UpdateTiling());
        }
    }
}
