/*
 * Drives the game camera rig inside the engine test harness: the orbit that follows the player,
 * the shake and impulse effects, field of view tied to an option and to speed, spinning while
 * paused, objects that take over the orbit, and pulling in in front of walls. MainCamera builds
 * the orbit, triggers PlayerLoaded so it finds the player at the origin, and steps one frame,
 * after which it rests at (0, 1.5, −5). Shaker fits a CameraShake with known falloff and
 * frequencies and registers that camera with GlobalRequirements, which is how shake effects in the
 * scene find it. Positions are checked against the resting point, mostly through Near or the
 * largest offset reached over a span of frames.
 */
using System;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Effects;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameTime;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CameraTests : EngineTest
    {
        private readonly GameObject player;

        public CameraTests()
        {
            // The orbit learns its target from the PlayerLoaded event, so every test needs an
            // event manager.
            Spawn<EventManager>("Events");
            player = new GameObject("Player");
        }

        // The main camera as a level has it: an orbit (5 back, pivot 1.5 up) following the loaded player.
        private CameraOrbit MainCamera(Action<GameObject> more = null)
        {
            var orbit = Spawn<CameraOrbit>("Main Camera", o =>
            {
                o.tag = "MainCamera";
                o.gameObject.AddComponent<Camera>();
                more?.Invoke(o.gameObject);
            });
            // The event is triggered after the orbit exists so that the orbit is already listening
            // when it fires.
            EventManager.Trigger(new PlayerLoaded(player));
            EngineLoop.Step(1 / 60f);
            return orbit;
        }

        private CameraShake Shaker(GameObject camera)
        {
            var shake = camera.AddComponent<CameraShake>();
            // Falloff goes linearly from 1 at distance 0 to 0 at distance 10. Sources farther than
            // minDistanceToShake 10 are ignored.
            shake.minDistanceToShake = 10;
            shake.shakeFalloff = AnimationCurve.Linear(0, 1, 10, 0);
            shake.startFrequencies = new Vector3(8, 10, 12);
            shake.frequencyReduce = new Vector3(8, 10, 12);
            shake.shakeEndAmplitudeReduce = 10;
            // Registers this camera as the main one so that scene effects reach its CameraShake
            // through GlobalRequirements.
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera;
                g.checkForErrors = false;
            });
            return shake;
        }

        /// <summary>
        /// Steps frame by frame for the given time and returns the largest distance the camera
        /// reached from rest.
        /// </summary>
        private float MaxOffsetOver(Transform camera, Vector3 rest, float seconds)
        {
            float max = 0;
            for (float t = 0; t < seconds; t += 1 / 60f)
            {
                EngineLoop.Step(1 / 60f);
                max = Mathf.Max(max, (camera.position - rest).magnitude);
            }
            return max;
        }

        [Fact]
        public void ShakeFromANearbyEffectSettlesAndImpulseEasesBack()
        {
            CameraShake shake = null;
            Transform cam = MainCamera(c => shake = Shaker(c)).transform;
            Vector3 rest = new Vector3(0, 1.5f, -5);
            Near(rest, cam.position);
            // The blast sits 2 units away, so falloff gives 1 − 2/10 = 0.8. Each of three axes can
            // offset by up to 0.8, hence the bound of 0.8 × √3.
            var blast = Spawn<ShakeCamera>("Blast", s => Set(s, "defaultAmplitude", 1f));
            blast.transform.position = rest + Vector3.right * 2;

            blast.Shake();
            Assert.InRange(MaxOffsetOver(cam, rest, 0.5f), 0.3f, 0.8f * Mathf.Sqrt(3));
            EngineLoop.Run(4);
            Near(rest, cam.position);

            // One frame after Impulse(2, 5), the camera is 2 units along its own forward axis. A
            // second later it has eased back to rest.
            shake.Impulse(2, 5);
            EngineLoop.Step(1 / 60f);
            Assert.Equal(2, Vector3.Dot(cam.position - rest, cam.forward), 3);
            EngineLoop.Run(1);
            Near(rest, cam.position);
        }

        [Fact]
        public void FieldOfViewFollowsTheOptionAndScalesWithSpeed()
        {
            var option = ScriptableObject.CreateInstance<FloatOption>();
            Set(option, "defaultValue", 70f);
            var fov = Spawn<FieldOfViewManager>("Main Camera", f =>
            {
                f.gameObject.AddComponent<Camera>();
                f.option = option;
            });
            EngineLoop.Step(1 / 60f);
            var camera = fov.GetComponent<Camera>();
            Assert.Equal(70, camera.fieldOfView);

            fov.DeltaChange(0.1f);
            Assert.Equal(77, camera.fieldOfView, 4);
        }

        [Fact]
        public void OrbitSpinsWhilePausedAndSwingsBehindOnResume()
        {
            // 12 degrees after one second matches 0.2 for each of the 60 frames.
            CameraOrbit orbit = MainCamera(c => c.AddComponent<CameraOrbitSpinWhilePaused>().spinSpeed = new Vector2(0.2f, 0));
            Pause.PauseGame(false);
            EngineLoop.Run(1);
            Assert.Equal(12, orbit.look.x, 3);
            Near(new Vector3(0, 1.5f, 0) + Quaternion.Euler(0, 12, 0) * Vector3.back * 5, orbit.transform.position);

            // On resume the orbit swings back behind the player, reaching look.x 0 and the rest
            // position within half a second.
            Pause.ResumeGame();
            EngineLoop.Run(0.5f);
            Assert.Equal(0, orbit.look.x, 3);
            Near(new Vector3(0, 1.5f, -5), orbit.transform.position);
        }

        [Fact]
        public void StealingObjectBecomesTheOrbitTarget()
        {
            CameraOrbit orbit = MainCamera();
            // The stealer stands at (10, 0, 0) facing +x. An orbit 5 behind it, pivoting 1.5 up,
            // puts the camera at (5, 1.5, 0).
            var boss = Spawn<CameraSteal>("Boss", s =>
            {
                s.transform.position = new Vector3(10, 0, 0);
                s.transform.rotation = Quaternion.Euler(0, 90, 0);
            });
            EngineLoop.Step(1 / 60f);

            Assert.Same(boss.transform, orbit.target);
            EngineLoop.Step(1 / 60f);
            Near(new Vector3(5, 1.5f, 0), orbit.transform.position);
        }

        [Fact]
        public void ShakesFromAfarOrWhilePausedDoNotMoveTheCamera()
        {
            CameraShake shake = null;
            Transform cam = MainCamera(c => shake = Shaker(c)).transform;
            Vector3 rest = cam.position;

            // 11 units is beyond minDistanceToShake, so the camera does not move at all.
            shake.Shake(rest + Vector3.right * 11, 1);
            Assert.Equal(0, MaxOffsetOver(cam, rest, 0.5f));

            // While paused, shakes and impulses leave the camera still but are not lost: after
            // resuming, the offset passes 0.5 within 0.1 s.
            Pause.PauseGame(false);
            shake.Shake(1);
            shake.Impulse(2, 5);
            Assert.Equal(0, MaxOffsetOver(cam, rest, 0.5f));
            Pause.ResumeGame();
            Assert.True(MaxOffsetOver(cam, rest, 0.1f) > 0.5f);
        }

        [Fact]
        public void OrbitPullsInFrontOfAWallBehindThePlayer()
        {
            CameraOrbit orbit = MainCamera();
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.size = new Vector3(10, 10, 0.2f);
            // The wall's front face, 0.1 out from its centre at z = −3, is at −2.9, so the camera
            // settles there instead of at −5. With targetDistance 2 the camera sits at −2, in
            // front of the wall, and no pull-in is needed.
            wall.transform.position = new Vector3(0, 1.5f, -3);

            EngineLoop.Run(0.5f);
            Assert.Equal(-2.9f, orbit.transform.position.z, 3);
            orbit.targetDistance = 2;
            EngineLoop.Run(0.5f);
            Assert.Equal(-2, orbit.transform.position.z, 3);
        }
    }
}
