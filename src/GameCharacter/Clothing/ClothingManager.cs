/*
 * Tracks one clothing object per ClothingType on a character. SetClothing instantiates a prefab,
 * lets an optional callback adjust the copy, and removes whatever held that slot. It then asks the
 * article to apply itself, records the returned object and raises onClothingAdded. RemoveClothing
 * raises onClothingRemoved and destroys the tracked object. With an enabled ragdoll controller,
 * the call is first forwarded to the ragdoll's ClothingManager so both models are dressed alike.
 * ClothingMountList supplies per-type mount transforms for mounted articles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.Inspector;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter.Clothing
{
    [Serializable]
    public class ClothingLoadedEvent : UnityEvent<GameObject> { }

    [MonoDoc("A list of transforms that clothing can be mounted to.")]
    public class ClothingMountList : HorseBehaviour
    {
        [Tooltip("Physics bones should be parented to a non-moving organization object")]
        public Transform physicsMountPoint;

        public MountPoint[] mountPoints;

        public Transform GetMountPoint(ClothingType type)
        {
            // An empty array gets its own message; a list without the requested type fails at the
            // null check below.
            if (!mountPoints.Any())
                throw new InvalidOperationException("No mount points defined");
            // The first entry with a matching type wins; a matching entry with no mount assigned
            // is treated as missing.
            var p = mountPoints.FirstOrDefault(mp => mp.type == type)?.mount;
            if (p == null)
                throw new InvalidOperationException("No mount point for " + type + " found!");
            return p;
        }
    }

    [Serializable]
    public class MountPoint
    {
        public ClothingType type;

        public Transform mount;
    }

    [MonoDoc("Manages application and swapping of character clothing")]
    public class ClothingManager : HorseBehaviour
    {
        public GameObject root;
        public RagdollOnDeath ragdollController;

        public ClothingLoadedEvent onClothingAdded, onClothingRemoved;

        /// <summary>
        /// Keyed by slot, so at most one object per ClothingType is tracked; values are the objects
        /// returned by ApplyToCharacter, not the instantiated prefabs.
        /// </summary>
        private Dictionary<ClothingType, GameObject> clothing;

        void Start()
        {
            clothing = new Dictionary<ClothingType, GameObject>();
        }


        /// <summary>
        /// Changes the specified clothing slot to show a specific piece of clothing
        /// </summary>
        public void SetClothing(ClothingArticle articlePrefab, Action<ClothingArticle> modifyInstance = null)
        {
            // Prefab assets have no scene, so a non-null scene name marks a scene instance and the
            // call is refused.
            if(articlePrefab.gameObject.scene.name != null)
            {
                Debug.LogError("You passed an instance to clothing manager, but it only takes prefabs!", gameObject);
                return;
            }

            // Start may not have run yet when another component's Start calls in first, so the
            // dictionary is created on demand.
            if (clothing == null)
                Start();

            if(ragdollController != null && ragdollController.enabled)
            {
                // The ragdoll gets the original prefab and callback and makes its own instance;
                // passing true also finds a manager on an inactive ragdoll.
                var ragDollClothing = ragdollController.GetRagdoll().GetComponentInChildren<ClothingManager>(true);
                if (ragDollClothing != null)
                {
                    ragDollClothing.SetClothing(articlePrefab, modifyInstance);
                }
            }

            var instance = Instantiate(articlePrefab.gameObject).GetComponent<ClothingArticle>();

            // The slot is read from the instance after this callback runs, so the callback may
            // change which slot is filled and replaced.
            if (modifyInstance != null)
                modifyInstance(instance);

            // Check if it needs to replace
            if (clothing.ContainsKey(instance.type))
            {
                // Remove it, gameobject will be destroyed
                RemoveClothing(instance.type);
            }

            // Apply clothing
            var applied = instance.ApplyToCharacter(gameObject, root);

            // Add clothing to dictionary
            clothing.Add(instance.type, applied);

            // Invoke clothing load event 
            onClothingAdded.Invoke(applied);
        }

        /// <summary>
        /// Removes clothing
        /// </summary>
        public void RemoveClothing(ClothingType type)
        {
            // Destroy object on character and remove it from tracking
            var clothingGameObject = clothing[type];

            // invoke removal event
            onClothingRemoved.Invoke(clothingGameObject);

            // The entry leaves tracking before the deferred Destroy, so SetClothing can add the
            // replacement under the same key right after.
            clothing.Remove(type);
            Destroy(clothingGameObject);
        }
    }
}
