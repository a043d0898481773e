using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Effects.EyeLookControllers;
using Assets.Scripts.GameCharacter.Effects.HeadLookControllers;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Inspector.Properties;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CharacterEffectsTests : EngineTest
    {
        public CharacterEffectsTests()
        {
            UnityEngine.Random.InitState(7);
        }

        private static Vector3 Yaw(float degrees) => Quaternion.Euler(0, degrees, 0) * Vector3.forward;

        private static MotionAnalyzer Motion(GameObject on, float samplePeriod = 0.1f)
        {
            var motion = on.GetComponent<MotionAnalyzer>() ?? on.AddComponent<MotionAnalyzer>();
            Set(motion, "samplePeriod", samplePeriod);
            return motion;
        }

        // A character whose head bone turns at most 45° from the body, with one bone eye that turns at most 30° in the head.
        private static LookManager LookRig(out Transform head, out Transform eye)
        {
            Transform headBone = null, eyeBone = null;
            LookManager look = Spawn<LookManager>("Hero", l =>
            {
                headBone = Child("Head", l.transform);
                headBone.localPosition = new Vector3(0, 1.7f, 0);
                l.headPosition = headBone;
                var single = headBone.gameObject.AddComponent<SingleBoneHead>();
                single.speed = 60;
                single.maxDifferenceRadians = 45 * Mathf.Deg2Rad;
                single.forwardTransform = l.transform;
                eyeBone = Child("Eye", headBone);
                eyeBone.localPosition = new Vector3(0.03f, 0, 0.1f);
                var boneEye = eyeBone.gameObject.AddComponent<BoneEye>();
                boneEye.mountPoint = eyeBone;
                boneEye.max = 30;
                l.SetDirectionTarget(Vector3.forward);
            });
            head = headBone;
            eye = eyeBone;
            return look;
        }

        private static StrikeInfo Blow(int damage, Vector3 direction) =>
            new StrikeInfo(null, CharacterFilter.Player, damage, Vector3.zero, direction, DamageType.GetDefaultType(), 0, 0);

        private class RagdollSeen : EventListener<RagdollEvent>
        {
            public RagdollEvent Event;

            public void HandleEvent(RagdollEvent evt) => Event = evt;
        }

        // J79: looking right turns the head within its limit, the eye goes on within its own, and the disable stack looks ahead.
        [Fact]
        public void LookTurnsHeadThenEyesWithinTheirLimitsAndDisableStackLooksAhead()
        {
            LookManager look = LookRig(out Transform head, out Transform eye);
            look.directionTarget = Vector3.right;
            EngineLoop.Run(3 / 60f);
            Near(Yaw(45), head.forward);
            Near(Yaw(75), eye.forward);

            look.PushDisableStack();
            EngineLoop.Step(1 / 60f);
            Near(Vector3.forward, head.forward);
            Near(Vector3.forward, eye.forward, 0.01f);
        }

        // J79: a bending chain shares the turn between neck and head, a joint left out keeps its offset, and UV eyes slide the pupil.
        [Fact]
        public void MultiBoneHeadSharesTheTurnAlongItsChainAndUVEyesSlideThePupil()
        {
            Transform neck = null, head = null, hair = null, tip = null;
            Spawn<LookManager>("Hero", l =>
            {
                neck = Child("Neck", l.transform);
                neck.localPosition = new Vector3(0, 1.5f, 0);
                head = Child("Head", neck);
                head.localPosition = new Vector3(0, 0.2f, 0);
                hair = Child("Hair", neck);
                hair.localPosition = new Vector3(0, 0.1f, 0);
                tip = Child("Tip", hair);
                tip.localPosition = new Vector3(0, 0, -0.2f);
                l.headPosition = head;
                l.directionTarget = Vector3.right;
                var bones = head.gameObject.AddComponent<MultiBoneHead>();
                bones.overrideAnimation = true;
                bones.segments = new[] { new BendingSegment { firstTransform = neck, lastTransform = head, bendingMultiplier = 0.6f } };
                bones.nonAffectedJoints = new[] { new NonAffectedJoints { joint = hair, effect = 0 } };

                Transform eyes = Child("Eyes", head);
                eyes.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Eye"));
                var uv = eyes.gameObject.AddComponent<EyeUV>();
                uv.size = new Vector2(0.5f, 0.5f);
                uv.mount = head;
                uv.normalDirection = Vector3.forward;
                uv.constrainDirection = Vector3.forward;
                uv.constrainAngle = 60;
                uv.movementAngleMap = new Vector2(45, 45);
            });
            Renderer eyeRenderer = head.GetComponentInChildren<Renderer>();

            EngineLoop.Run(0.6f, 0.2f);
            // 90° is 60° past maxAngleDifference 30, split evenly over the two bones.
            Near(Yaw(30), neck.forward);
            Near(Yaw(60), head.forward);
            Near(new Vector3(0, 0, -0.2f), tip.position - hair.position);
            // The target is 30° right of the eye's normal: (-30 + 45) / 90 - 0.25 across, centred (0.25) up.
            Assert.Equal(new Vector2(0.5f, 0.5f), eyeRenderer.sharedMaterial.mainTextureScale);
            Assert.Equal(1 / 6f - 0.25f, eyeRenderer.sharedMaterial.mainTextureOffset.x, 3);
            Assert.Equal(0.25f, eyeRenderer.sharedMaterial.mainTextureOffset.y, 3);
        }

        [Fact]
        public void TransformTargetsAimAtTheirAimTargetAndTooCloseTargetsHoldTheLastLook()
        {
            LookManager look = LookRig(out Transform head, out _);
            BoneHead bone = head.GetComponent<BoneHead>();
            var tower = new GameObject("Tower").transform;
            tower.position = new Vector3(10, 1.7f, 0);
            Transform beacon = Child("Beacon", tower);
            beacon.gameObject.AddComponent<AimTarget>();
            beacon.localPosition = new Vector3(-10, 0, 10);

            look.SetTransformTarget(tower);
            EngineLoop.Step(1 / 60f);
            Near(head.position + new Vector3(0, 0, 10), bone.target);

            look.minimumDistance = 1;
            look.SetPositionTarget(head.position + new Vector3(0.5f, 0, 0));
            EngineLoop.Step(1 / 60f);
            Near(head.position + new Vector3(0, 0, 10), bone.target);
            look.SetPositionTarget(head.position + new Vector3(2, 0, 0));
            EngineLoop.Step(1 / 60f);
            Near(head.position + new Vector3(10, 0, 0), bone.target);
        }

        [Fact]
        public void UnbalancedDisableStackIsReported()
        {
            LookManager look = Spawn<LookManager>("Hero", l => l.headPosition = l.transform);
            for (int i = 0; i < 10; i++)
            {
                look.PushDisableStack();
            }

            Assert.Empty(Log);
            look.PushDisableStack();
            Assert.Equal(new[] { "Disable stack is unusually large" }, Log);

            for (int i = 0; i < 11; i++)
            {
                look.PopDisableStack();
            }

            Assert.Single(Log);
            look.PopDisableStack();
            Assert.Equal("Disable stack is less than zero!", Log.Last());
        }

        // J80: a recoil pushes the head along the flattened -camera.forward, eases back and holds the listed behaviours off meanwhile.
        [Fact]
        public void RecoilPushesTheHeadOffThenEasesBackAndReenablesTheLook()
        {
            Spawn<Camera>("Main Camera", c =>
            {
                c.tag = "MainCamera";
                c.transform.position = new Vector3(0, 3, -6);
                c.transform.rotation = Quaternion.Euler(20, 0, 0);
            });
            Transform head = null;
            LookManager look = null;
            BoneHeadRecoil recoil = Spawn<BoneHeadRecoil>("Mage", r =>
            {
                Motion(r.gameObject);
                head = Child("Head", r.transform);
                head.localPosition = new Vector3(0, 1.7f, 0);
                look = r.gameObject.AddComponent<LookManager>();
                look.headPosition = head;
                Set(r, "head", head);
                Set(r, "speed", 10f);
                Set(r, "disableDuringRecoil", new Behaviour[] { look });
            });
            EngineLoop.Step(1 / 60f);

            recoil.Recoil(0.1f);
            Assert.False(look.enabled);
            var offsets = new List<Vector3>();
            for (int frame = 0; frame < 12; frame++)
            {
                // The animator poses the head each frame before the recoil is added.
                head.localPosition = new Vector3(0, 1.7f, 0);
                EngineLoop.Step(1 / 60f);
                offsets.Add(head.localPosition - new Vector3(0, 1.7f, 0));
            }

            Near(new Vector3(0, 0, -0.1f), offsets[0]);
            Near(new Vector3(0, 0, -0.1f * 5 / 6), offsets[1]);
            Assert.Equal(Vector3.zero, offsets.Last());
            Assert.True(look.enabled);
        }

        [Fact]
        public void RecoilNeedsAMainCameraAndGrowsWhileMoving()
        {
            Transform head = null;
            BoneHeadRecoil recoil = Spawn<BoneHeadRecoil>("Mage", r =>
            {
                Motion(r.gameObject);
                head = Child("Head", r.transform);
                Set(r, "head", head);
                Set(r, "speed", 10f);
                Set(r, "movingMultiplier", 3f);
            });
            recoil.Recoil(0.1f);
            EngineLoop.Step(1 / 60f);
            Assert.Equal(Vector3.zero, head.localPosition);

            Spawn<Camera>("Main Camera", c => c.tag = "MainCamera");
            for (int frame = 0; frame < 15; frame++)
            {
                recoil.transform.position += new Vector3(2 / 60f, 0, 0);
                EngineLoop.Step(1 / 60f);
            }

            recoil.Recoil(0.1f);
            EngineLoop.Step(1 / 60f);
            Near(new Vector3(0, 0, -0.3f), head.localPosition);
        }

        // J81: rising at 5 u/s with factor 2 leans the model 10°; once landed it eases back, then switches itself off.
        [Fact]
        public void RisingLeansTheModelAndLandingEasesBackThenSwitchesOff()
        {
            Transform model = null;
            TiltByVerticalVelocity tilt = null;
            Transform jumper = Spawn<MotionAnalyzer>("Jumper", m =>
            {
                model = Child("Model", m.transform);
                tilt = model.gameObject.AddComponent<TiltByVerticalVelocity>();
                Set(tilt, "motion", Motion(m.gameObject, 0));
                Set(tilt, "factor", 2f);
                Set(tilt, "factorLerp", 12f);
                Set(tilt, "maxTilt", 20f);
            }).transform;
            EngineLoop.Step(1 / 60f);

            tilt.SetActive(true);
            for (int frame = 0; frame < 30; frame++)
            {
                // The animator poses the model before the tilt is added.
                model.localRotation = Quaternion.identity;
                jumper.position += new Vector3(0, 5 / 60f, 0);
                EngineLoop.Step(1 / 60f);
            }

            Assert.Equal(10, model.localEulerAngles.y, 1);

            tilt.SetActive(false);
            var eased = new List<float>();
            while (tilt.enabled && eased.Count < 60)
            {
                model.localRotation = Quaternion.identity;
                EngineLoop.Step(1 / 60f);
                eased.Add(Mathf.DeltaAngle(0, model.localEulerAngles.y));
            }

            Assert.Equal(8, eased[0], 1);
            Assert.InRange(eased.Count, 15, 30);
            Assert.InRange(eased.Last(), 0, 0.1f);
            Assert.False(tilt.enabled);
        }

        [Fact]
        public void TiltStaysOffUntilActivatedAndIsClampedToMaxTilt()
        {
            var tilt = Spawn<TiltByVerticalVelocity>("Jumper", t =>
            {
                Set(t, "motion", Motion(t.gameObject, 0));
                Set(t, "factor", 2f);
                Set(t, "factorLerp", 60f);
                Set(t, "maxTilt", 20f);
            });
            for (int frame = 0; frame < 10; frame++)
            {
                tilt.transform.position += new Vector3(0, -15 / 60f, 0);
                EngineLoop.Step(1 / 60f);
            }

            Assert.False(tilt.enabled);
            Assert.Equal(0, tilt.transform.localEulerAngles.y);

            tilt.SetActive(true);
            tilt.transform.position += new Vector3(0, -15 / 60f, 0);
            EngineLoop.Step(1 / 60f);
            Assert.Equal(-20, Mathf.DeltaAngle(0, tilt.transform.localEulerAngles.y), 2);
        }

        // J82: running at 3 u/s while turning 90°/s drives Speed and Direction; disabling zeroes them.
        [Fact]
        public void MovementDrivesSpeedAndDirectionAndDisablingZeroesThem()
        {
            var animation = Spawn<MovementBasedAnimation>("Runner", m =>
            {
                m.motion = Motion(m.gameObject);
                m.speedLerp = 60;
                m.turnLerp = 60;
                m.turnScale = 0.5f;
            });
            Animator animator = animation.GetComponent<Animator>();
            EngineLoop.Step(1 / 60f);
            for (int frame = 0; frame < 20; frame++)
            {
                animation.transform.position += animation.transform.forward * (3 / 60f);
                animation.transform.Rotate(0, 1.5f, 0);
                EngineLoop.Step(1 / 60f);
            }

            Assert.Equal(3, animator.GetFloat("Speed"), 1);
            // The sign follows the code's DeltaAngle(current, previous) (JOBS lead); the size is rate x turnScale.
            Assert.Equal(45, Mathf.Abs(animator.GetFloat("Direction")), 1);

            animation.enabled = false;
            Assert.Equal((0f, 0f), (animator.GetFloat("Speed"), animator.GetFloat("Direction")));
        }

        // J83: a 4x2 slash sheet at 8 fps played once shows, steps through its 8 tiles in 1 s, then hides.
        [Fact]
        public void ScriptedSheetPlaysItsTilesOnceThenHides()
        {
            var sheet = Spawn<AnimateTiledTexture>("Slash", a =>
            {
                a.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Slash"));
                a.columns = 4;
                a.rows = 2;
                a.framesPerSecond = 8;
                a.scriptControl = true;
            });
            EngineLoop.Step(1 / 8f);
            Assert.False(sheet.gameObject.activeSelf);

            sheet.Play(false);
            Assert.True(sheet.gameObject.activeSelf);
            Material material = sheet.GetComponent<Renderer>().material;
            var tiles = new List<Vector2> { material.mainTextureOffset };
            for (int frame = 0; frame < 7; frame++)
            {
                EngineLoop.Step(1 / 8f);
                tiles.Add(material.mainTextureOffset);
            }

            Assert.Equal(new Vector2(0.25f, 0.5f), material.mainTextureScale);
            Assert.Equal(Enumerable.Range(0, 8).Select(i => new Vector2(i % 4 / 4f, i / 4 / 2f)), tiles);
            Assert.True(sheet.gameObject.activeSelf);
            EngineLoop.Step(1 / 8f);
            Assert.False(sheet.gameObject.activeSelf);
        }

        [Fact]
        public void SelfPlayingSheetLoopsAndIgnoresPlay()
        {
            var sheet = Spawn<AnimateTiledTexture>("Torch", a =>
            {
                a.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Fire"));
                a.framesPerSecond = 4;
            });
            EngineLoop.Step(1 / 4f);
            sheet.Play(false);
            Material material = sheet.GetComponent<Renderer>().material;
            var tiles = new List<Vector2> { material.mainTextureOffset };
            for (int frame = 0; frame < 5; frame++)
            {
                EngineLoop.Step(1 / 4f);
                tiles.Add(material.mainTextureOffset);
            }

            Assert.Equal(new[] { Vector2.zero, new Vector2(0.5f, 0), new Vector2(0, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(0.5f, 0) }, tiles);
            Assert.True(sheet.gameObject.activeSelf);
        }

        // J84: a blink curve drives blend shape 0 up to 100 and back, once at once and again 2 to 6 s later.
        [Fact]
        public void BlinksDriveTheBlendShapeAtRandomIntervals()
        {
            var blinker = Spawn<ShapeKeyAnimator>("Face", s =>
            {
                s.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 1), new Keyframe(0.2f, 0));
                s.shapeKeys = new[] { 0 };
                s.animationInterval = new MinMaxSlider(2, 6, 0.1f, 100);
            });
            SkinnedMeshRenderer skin = blinker.GetComponent<SkinnedMeshRenderer>();
            var weights = new List<float>();
            for (int frame = 0; frame < 400; frame++)
            {
                EngineLoop.Step(1 / 60f);
                weights.Add(skin.GetBlendShapeWeight(0));
            }

            List<int> blinkStarts = Enumerable.Range(1, weights.Count - 1).Where(i => weights[i] > 50 && weights[i - 1] <= 50).ToList();
            Assert.InRange(weights.Take(15).Max(), 99, 100);
            Assert.Equal(0, weights[20]);
            Assert.Equal(2, blinkStarts.Count);
            Assert.InRange(blinkStarts[1] - blinkStarts[0], 2 * 60, 6 * 60 + 1);
        }

        // J85: a yaw torque of 5 is kicked into the body every 1 to 2 s.
        [Fact]
        public void SwasherKicksTheBodyWithATorqueEachPeriod()
        {
            var swasher = Spawn<SwishySwasher>("Flag", s =>
            {
                Rigidbody body = s.GetComponent<Rigidbody>();
                body.useGravity = false;
                body.angularDrag = 0;
                body.maxAngularVelocity = 100;
                s.torques = new[] { new Vector3(0, 5, 0) };
                s.swishPeriod = new MinMaxSlider(1, 2, 0, 10);
            });
            Rigidbody rigidbody = swasher.GetComponent<Rigidbody>();

            EngineLoop.Run(0.95f);
            Assert.Equal(Vector3.zero, rigidbody.angularVelocity);
            EngineLoop.Run(1.1f);
            Assert.Equal(new Vector3(0, 5, 0), rigidbody.angularVelocity);
            EngineLoop.Run(2);
            Assert.Equal(new Vector3(0, 10, 0), rigidbody.angularVelocity);
            Assert.NotEqual(0, swasher.transform.eulerAngles.y);
        }

        // J86: a running character killed by a blow gets its ragdoll in its place and pose, announced, then moving on the next tick.
        [Fact]
        public void KilledCharacterIsReplacedByItsRagdollMovingWithItAndTheBlow()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
            GameObject prefab = EngineLoop.CreatePrefab("Grunt Ragdoll");
            Transform hips = Child("Hips", prefab.transform);
            hips.localPosition = new Vector3(0, 1, 0);
            hips.gameObject.AddComponent<Rigidbody>();
            Child("Prop", prefab.transform).gameObject.AddComponent<Rigidbody>().isKinematic = true;
            CharacterHitBox box = Fighter("Grunt", c =>
            {
                Motion(c.gameObject);
                var ragdoll = c.gameObject.AddComponent<RagdollOnDeath>();
                ragdoll.ragdollPrefab = prefab;
                ragdoll.strikeDirectionEffectStat = Fixed(3);
            });
            GameObject grunt = box.transform.parent.gameObject;
            grunt.transform.rotation = Quaternion.Euler(0, 90, 0);
            var seen = new RagdollSeen();
            EventManager.RegisterListener(seen, grunt);
            for (int frame = 0; frame < 15; frame++)
            {
                grunt.transform.position += new Vector3(4 / 60f, 0, 0);
                EngineLoop.Step(1 / 60f);
            }

            GameObject body = grunt.GetComponent<RagdollOnDeath>().GetRagdoll();
            Assert.False(body.activeSelf);
            Assert.Equal("Ragdolls", body.transform.parent.name);
            body.transform.Find("Hips").localPosition = new Vector3(3, 0, 0);

            StrikeInfo blow = Blow(500, new Vector3(0, 0, 2));
            Assert.True(box.Strike(blow));
            Assert.True(body.activeSelf);
            Near(grunt.transform.position, body.transform.position);
            Near(Vector3.right, body.transform.forward);
            Assert.Equal(new Vector3(0, 1, 0), body.transform.Find("Hips").localPosition);
            Assert.Same(body, seen.Event.NewBody);
            Assert.Same(blow, seen.Event.Strike);
            Rigidbody[] bodies = body.GetComponentsInChildren<Rigidbody>();
            Assert.Equal(Vector3.zero, bodies[0].velocity);

            EngineLoop.Step(1 / 60f);
            Near(new Vector3(4, 0, 3), bodies[0].velocity, 0.01f);
            Assert.Equal(Vector3.zero, bodies[1].velocity);
        }

        // J87: a still ragdoll sleeps (kinematic), a punt wakes and pushes it, and once still again it sleeps and goes away.
        [Fact]
        public void StillRagdollSleepsAPuntWakesItAndItIsPutAwayAfterSleeping()
        {
            var sleeper = Spawn<StopRagdollWhenStill>("Ragdoll", s =>
            {
                Motion(s.gameObject);
                Rigidbody hips = s.gameObject.AddComponent<Rigidbody>();
                hips.useGravity = false;
                hips.drag = 10;
                s.sleepAfterStill = 0.5f;
                s.destroyAfterSleep = 0.5f;
                s.gameObject.AddComponent<RagdollPunt>().strikeDirectionEffect = 2;
            });
            Rigidbody body = sleeper.GetComponent<Rigidbody>();

            EngineLoop.Run(0.4f);
            Assert.False(body.isKinematic);
            EngineLoop.Run(0.3f);
            Assert.True(body.isKinematic);

            sleeper.GetComponent<RagdollPunt>().Punt(Blow(10, new Vector3(0, 0, 3)));
            Assert.False(body.isKinematic);
            Assert.Equal(new Vector3(0, 0, 6), body.velocity);
            EngineLoop.Run(0.5f);
            Assert.True(sleeper.gameObject.activeSelf && !body.isKinematic);
            Assert.True(sleeper.transform.position.z > 0.3f);
            EngineLoop.Run(1.5f);
            Assert.False(sleeper.gameObject.activeSelf);
            Assert.True(body.isKinematic);
        }

        [Fact]
        public void BonesKinematicAtStartAreNeitherWokenNorPunted()
        {
            Rigidbody prop = null;
            var punt = Spawn<RagdollPunt>("Ragdoll", p =>
            {
                Motion(p.gameObject);
                p.gameObject.AddComponent<StopRagdollWhenStill>();
                p.gameObject.AddComponent<Rigidbody>().useGravity = false;
                prop = Child("Prop", p.transform).gameObject.AddComponent<Rigidbody>();
                prop.isKinematic = true;
            });
            EngineLoop.Step(1 / 60f);

            punt.Punt(Blow(10, Vector3.forward));
            Assert.True(prop.isKinematic);
            Assert.Equal(Vector3.zero, prop.velocity);
            Assert.Equal(new Vector3(0, 0, 10), punt.GetComponent<Rigidbody>().velocity);
        }
    }
}
