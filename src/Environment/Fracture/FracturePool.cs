using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Environment.Fracture
{
    //A pool for storing and hadneling fractured objects on demand
    public class FracturePool : HorseLibs.HorseBehaviour
    {
        //Object to instance
        public GameObject prefab;
        //Time between fracture entries
        public float updateTime;
        //Number of instances to create
        public int poolSize;
        //How long to wait after all parts have done their tweens before making them invisible
        [Space(10f)]
        public float hideTime;
        //Objects not currently used
        private Pool<FracturedObject> pool;
        //The pending hide timer of each object
        private readonly Dictionary<FracturedObject, UnityEngine.Coroutine> hiding = new Dictionary<FracturedObject, UnityEngine.Coroutine>();

        //Instance a set of objects that will be reused
        private void Start()
        {
            // The second argument and name are passed straight to Pool; their meaning lives in
            // Pool, so keep them in step with how it rotates objects.
            pool = new Pool<FracturedObject>(updateTime, true, "Fracture Pool - " + name);
            for (int i = 0; i < poolSize; i++)
            {
                // Every instance is made up front, so FractureAt never instantiates at runtime;
                // poolSize fixes how many fractures can be live at once.
                pool.AddObject(prefab.CreateInstance<FracturedObject>(true));
            }
        }

        //Triggger a fracture at a location - this is a public gateway where other objects can trigger a fractured object instance
        //Load a fractured object to operate on, give it information, then start a timer to turn it off
        public FracturedObject FractureAt(Vector3 position, Quaternion rotation, Vector3 forcePoint, Vector3 force)
        {
            // Position and rotation are set before ApplyForce so the force is applied from the new
            // placement, not the pooled one.
            FracturedObject fractured = pool.LoadActiveObject(); //As the fractured object is supposedly doing things, we need a pool that rotates early
            fractured.GetTransform().position = position;
            fractured.GetTransform().rotation = rotation;
            fractured.ApplyForce(forcePoint, force);
            // Each call starts its own hide timer; a reused object that is loaded again before
            // hideTime drops the earlier timer.
            if (hiding.TryGetValue(fractured, out UnityEngine.Coroutine hide))
                StopCoroutine(hide);
            hiding[fractured] = StartCoroutine(HideFractured(fractured));

            return fractured;
        }

        private IEnumerator HideFractured(FracturedObject fractured)
        {
            yield return new WaitForSeconds(hideTime);
            fractured.Hide();
        }
    }
}
