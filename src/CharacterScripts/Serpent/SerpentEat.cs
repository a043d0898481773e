/*
 * Runs a one-time scripted death when the player hits the level boundary. Start builds the serpent
 * from its prefab, hides it and parents it under the Miscellaneous group. The first LevelBoundHit
 * event places the serpent along this object's flattened forward direction, triggers its "Open"
 * animation, pulls the main camera's orbit distance out and starts EatenSequence. That coroutine
 * plays the eat clip, hides the character's skinned meshes after hideTime and, after a further
 * killTime, deals int.MaxValue direct damage.
 */
using System.Collections;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Environment;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.CharacterScripts.Serpent {
    public class SerpentEat : HorseBehaviour, EventListener<LevelBoundHit> {
        public float distanceBehind;
        public GameObject serpentPrefab;
        public float speed;
        public float cameraDistanceMultiplier;
        public float cameraDistanceSpeedMultipler;
        public float hideTime = 0.4f;
        public float killTime = 2.5f;
        public AudioClip eatClip;
        public AProps clipSettings;
        public DamageType damageType;
        public float knockback;
        public float stun;

        /// <summary>
        /// Set on the first event and never cleared, so the sequence runs at most once per
        /// component lifetime.
        /// </summary>
        private bool spawned;

        private GameObject instance;
        private GameObject player;

        private void Start(){
            EventManager.RegisterListener<LevelBoundHit>(this);
            
            instance = serpentPrefab.CreateInstance();
            instance.SetActive(false);
            instance.transform.parent = GlobalParent.GetMiscellaneousParent();
        }

        public void HandleEvent(LevelBoundHit evt){
            if (spawned){
                return;
            }
            
            spawned = true;
            // The collider that hit the bound is taken as the player; EatenSequence later looks
            // for its Character among that object's children.
            player = evt.Collider.gameObject;
            instance.SetActive(true);
            Vector3 direction = transform.forward;
            // Zeroing y keeps the serpent level with this object, but the vector is not
            // renormalized. With forward (0, 0.6, 0.8) and distanceBehind 10, the offset is (0, 0,
            // 8), not 10.
            direction.y = 0;
            instance.transform.position = transform.position + (direction * distanceBehind);
            instance.GetComponentInChildren<Animator>().SetTrigger("Open");
            CameraOrbit cam = Camera.main.GetComponent<CameraOrbit>();
            // Both camera values are multiplied from their current settings and are not restored
            // here.
            cam.targetDistance *= cameraDistanceMultiplier;
            cam.antiCollideSpeed *= cameraDistanceSpeedMultipler;
            StartCoroutine(EatenSequence());
        }

        private void Update(){
        }

        private IEnumerator EatenSequence(){
            // play clip
            GlobalRequirements.Instance.AudioManager.PlayClip2D(eatClip, clipSettings);
            Character character = player.GetComponentInChildren<Character>();
            GameObject baseObject = character.baseObject;
            // The delays add up: with the defaults, the meshes hide at 0.4 s and the damage lands
            // at 2.9 s after the event.
            yield return new WaitForSeconds(hideTime);
            // hide
            baseObject.GetComponentsInChildren<SkinnedMeshRenderer>().ForEach(m => m.enabled = false); 
            yield return new WaitForSeconds(killTime);
            // kill
            CharacterFilter filter = new CharacterFilter();
            // doesn't matter
            filter.teams = new[]{CharacterTeam.AI_ENEMY};
            // The damage amount is int.MaxValue and it is applied from above with Vector3.down.
            StrikeInfo info =
                new StrikeInfo(gameObject, filter, int.MaxValue, player.transform.position, Vector3.down,
                    this.damageType, this.knockback, this.stun);
            character.DirectDamage(info);
        }
    }
}
