/*
 * Plays a one-shot wave along a serpent's nodes. Animate resets the time and enables the
 * component. Each Update then scales every node and shifts its local position, using curves
 * sampled at the node's place along the body plus the elapsed time, and passes a highlight
 * position to the renderer's material. Animate has to run first, because it creates the property
 * block. The component turns itself off once time passes 2.
 */
using System;
using Assets.Scripts.CharacterScripts.Serpent;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace CharacterScripts.Mistwraith
{
    public class SerpentCurveAnimation : HorseBehaviour
    {
        [SerializeField] SerpentNodeManager nodes;
        [SerializeField] AnimationCurve scaleEffectOverBody;
        [SerializeField] AnimationCurve scaleOverTime;
        [SerializeField] AnimationCurve yOverTime;
        [SerializeField] AnimationCurve yEffectOverBody;
        [SerializeField] float indexOffset;
        [SerializeField] float speed;
        [SerializeField] bool flip;
        [SerializeField] SkinnedMeshRenderer render;
        [SerializeField] AnimationCurve highlightPosition;

        float time;

        MaterialPropertyBlock block;
        int pointID;
        
        public void Animate()
        {
            time = 0f;
            enabled = true;
            block = new MaterialPropertyBlock();
            render.GetPropertyBlock(block);
            pointID = Shader.PropertyToID("_CentrePoint");
        }
        
        void Update()
        {
            time += Time.deltaTime * speed;
            
            foreach (var node in nodes.nodes)
            {
                // Maps body order to the range −1 to indexOffset−1; with 10 nodes, Index 5 and
                // indexOffset 2, the result is 5/10·2−1 = 0. flip reverses the order through
                // Length − Index.
                var index = (float)(flip ? nodes.nodes.Length - node.Index : node.Index) / nodes.nodes.Length * indexOffset -1;
                // Adding 1 samples the body curves over 0 to indexOffset.
                var scaleStrength = scaleEffectOverBody.Evaluate(index + 1);
                // Sampling at index + time makes the pulse travel along the body as time grows.
                var scale = scaleOverTime.Evaluate(index+time)*scaleStrength;
                // A curve value of 0 leaves the node at unit scale.
                node.transform.localScale = Vector3.one + Vector3.one * scale;

                var yStrength = yEffectOverBody.Evaluate(index + 1);
                var y = yOverTime.Evaluate(index + time) * yStrength;
                node.transform.localPosition = node.transform.localPosition.MoveZ(y);
            }

            // Only the x component of _CentrePoint carries the highlight curve's value.
            block.SetVector(pointID, new Vector3(highlightPosition.Evaluate(time), 0, 0));
            render.SetPropertyBlock(block);

            if (time > 2f)
            {
                enabled = false;
            }
        }
    }
}
