/*
 * Tests the character effect components: head and eye look control with its disable stack, bending
 * look chains and UV eyes, recoil of the head, tilting by vertical speed, animator parameters from
 * movement, tiled sprite sheets, blend-shape blinks, torque kicks, and ragdoll swap, sleep and
 * punt. Most set-ups hang objects under a spawned root with Child, write private fields with Set,
 * and give a MotionAnalyzer through Motion when the effect reads movement. Motion is then faked by
 * moving transforms frame by frame. Random delays come from a fixed seed set in the constructor,
 * so interval checks repeat from run to run. Expected angles and positions are worked out from the
 * configured limits and rates.
 */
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
            // Seeds Unity's random generator so blink and torque intervals are the same on every
            // run.
            UnityEngine.Random.InitState(7);
        }

        /// <summary>
        /// Unit vector of a horizontal heading the given number of degrees from +z.
        /// </summary>
        private static Vector3 Yaw(float degrees) => Quaternion.Euler(0, degrees, 0) * Vector3.forward;

        /// <summary>
        /// Reuses a MotionAnalyzer already on the object or adds one, sets its sample period, and
        /// returns it for chaining into Set.
        /// </summary>
        private static MotionAnalyzer Motion(GameObject on, float samplePeriod = 0.1f) =>
            Set(on.GetComponent<MotionAnalyzer>() ?? on.AddComponent<MotionAnalyzer>(), "samplePeriod", samplePeriod);

        /// <summary>
        /// A strike whose only varying part is its direction, used both to kill characters and to
        /// punt ragdolls.
        /// </summary>
        private static StrikeInfo Blow(Vector3 direction) =>
            new StrikeInfo(null, CharacterFilter.Player, 500, Vector3.zero, direction, DamageType.GetDefaultType(), 0, 0);

        /// <summary>
        /// Keeps only the most recent ragdoll event, which is all the ragdoll test needs.
        /// </summary>
        private class RagdollSeen : EventListener<RagdollEvent>
        {
            public RagdollEvent Event;

            public void HandleEvent(RagdollEvent evt) => Event = evt;
        }

        // J79: head and eye turn within their limits; the disable stack looks ahead.
        [Fact]
        public void LookTurnsHeadThenEyesWithinTheirLimitsAndDisableStackLooksAhead()
        {
            Transform head = null, eye = null;
            var look = Spawn<LookManager>("Hero", l =>
            {
                head = Child("Head", l.transform);
                head.localPosition = new Vector3(0, 1.7f, 0);
                l.headPosition = head;
                var single = head.gameObject.AddComponent<SingleBoneHead>();
                single.speed = 60;
                single.maxDifferenceRadians = 45 * Mathf.Deg2Rad;
                single.forwardTransform = l.transform;
                eye = Child("Eye", head);
                eye.localPosition = new Vector3(0.03f, 0, 0.1f);
                var boneEye = eye.gameObject.AddComponent<BoneEye>();
                boneEye.mountPoint = eye;
                boneEye.max = 30;
                // The target is due right, 90°. The head stops at its 45° limit and the eye adds
                // its 30° maximum, facing 75°.
                l.SetDirectionTarget(Vector3.right);
            });
            EngineLoop.Run(3 / 60f);
            Near(Yaw(45), head.forward);
            Near(Yaw(75), eye.forward);
            // This eye has no look manager driving it and an offset of 10 units up.
            var still = Spawn<BoneEye>("Still Eye", e => (e.mountPoint, e.max, e.offset) = (e.transform, 30, new Vector3(0, 10, 0)));
            EngineLoop.Run(3 / 60f);
            Near(Vector3.forward, still.transform.forward); // no target: the eye holds its facing

            // Pushing the disable stack sends head and eye back to facing ahead within one frame.
            look.PushDisableStack();
            EngineLoop.Step(1 / 60f);
            Near(Vector3.forward, head.forward);
            Near(Vector3.forward, eye.forward, 0.01f);

            // A transform target aims at its AimTarget; one within minimumDistance holds the last look.
            look.PopDisableStack();
            var bone = head.GetComponent<BoneHead>();
            var tower = new GameObject("Tower").transform;
            tower.position = new Vector3(10, 1.7f, 0);
            // The beacon's local (−10, 0, 10) under a tower at (10, 1.7, 0) puts it at (0, 1.7,
            // 10). That is head + (0, 0, 10), showing the aim goes to the AimTarget child rather
            // than the tower.
            Child("Beacon", tower).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(-10, 0, 10);
            look.SetTransformTarget(tower);
            EngineLoop.Step(1 / 60f);
            Vector3 beacon = head.position + new Vector3(0, 0, 10);
            Near(beacon, bone.target);

            // A target 0.5 away is under minimumDistance 1, so the bone keeps the beacon. A target
            // 2 to the right is accepted, and the bone aims 10 units along that direction.
            look.minimumDistance = 1;
            look.SetPositionTarget(head.position + new Vector3(0.5f, 0, 0));
            EngineLoop.Step(1 / 60f);
            Near(beacon, bone.target);
            look.SetPositionTarget(head.position + new Vector3(2, 0, 0));
            EngineLoop.Step(1 / 60f);
            Near(head.position + new Vector3(10, 0, 0), bone.target);
            look.SetTransformTarget(null); // cleared: looks ahead
            EngineLoop.Step(1 / 60f);
            Near(head.position + new Vector3(0, 0, 10), bone.target);

            // Below 0 or above 10, the stack logs.
            look.PopDisableStack();
            // One extra pop takes the stack below zero and twelve pushes take it past ten. Log
            // must then hold exactly the two warnings, one of each.
            for (int i = 0; i < 12; i++)
            {
                look.PushDisableStack();
            }

            Assert.Equal(new[] { "Disable stack is less than zero!", "Disable stack is unusually large" }, Log);
        }

        // J79: a bending chain shares the turn, a joint left out keeps its offset, UV eyes slide the pupil.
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
                // The chain runs from neck to head with a 0.6 bending multiplier. The target is
                // right, and the asserts expect the neck at 30° and the head at 60°.
                bones.segments = new[] { new BendingSegment { firstTransform = neck, lastTransform = head, bendingMultiplier = 0.6f } };
                // An effect of 0 keeps the hair out of the bend, so the tip stays 0.2 behind the
                // hair in world space even though its parent neck has turned.
                bones.nonAffectedJoints = new[] { new NonAffectedJoints { joint = hair, effect = 0 } };

                var eyes = Child("Eyes", head);
                eyes.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Eye"));
                var uv = eyes.gameObject.AddComponent<EyeUV>();
                uv.size = new Vector2(0.5f, 0.5f);
                uv.mount = head;
                uv.normalDirection = Vector3.forward;
                uv.constrainDirection = Vector3.forward;
                uv.constrainAngle = 60;
                uv.movementAngleMap = new Vector2(45, 45);
            });
            EngineLoop.Run(0.6f, 0.2f);
            Near(Yaw(30), neck.forward);
            Near(Yaw(60), head.forward);
            Near(new Vector3(0, 0, -0.2f), tip.position - hair.position);
            Vector2 pupil = head.GetComponentInChildren<Renderer>().sharedMaterial.mainTextureOffset;
            // The head faces 60° and the target is at 90°, leaving 30°. 30/45 of the map times
            // half the 0.5 size gives 1/6, and the −0.25 centres that within the texture.
            Assert.Equal(1 / 6f - 0.25f, pupil.x, 3);
            Assert.Equal(0.25f, pupil.y, 3);
        }

        // J80: a recoil (needs a main camera) pushes the head, eases back, holding the look off.
        [Fact]
        public void RecoilPushesTheHeadOffThenEasesBackAndReenablesTheLook()
        {
            Transform head = null;
            LookManager look = null;
            var recoil = Spawn<BoneHeadRecoil>("Mage", r =>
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
            // Without a camera tagged MainCamera, Recoil leaves the look manager enabled.
            recoil.Recoil(0.1f);
            Assert.True(look.enabled);

            Spawn<Camera>("Main Camera", c =>
            {
                c.tag = "MainCamera";
                c.transform.rotation = Quaternion.Euler(20, 0, 0);
            });
            // With a main camera present, recoil switches off every behaviour in
            // disableDuringRecoil until it has eased back.
            recoil.Recoil(0.1f);
            Assert.False(look.enabled);
            EngineLoop.Step(1 / 60f);
            // One frame after a 0.1 recoil, the head sits 0.1 back along z with no change in
            // height, despite the camera's 20° pitch.
            Near(new Vector3(0, 1.7f, -0.1f), head.localPosition);
            for (int frame = 0; frame < 11; frame++)
            {
                // The animator poses the head before the recoil.
                head.localPosition = new Vector3(0, 1.7f, 0);
                EngineLoop.Step(1 / 60f);
            }

            // Twelve frames at speed 10 are enough to return the head exactly to its posed
            // position and turn the look back on.
            Assert.Equal(new Vector3(0, 1.7f, 0), head.localPosition);
            Assert.True(look.enabled);
        }

        // J81: once activated, rising leans the model up to maxTilt; landed, it eases back and switches off.
        [Fact]
        public void RisingLeansTheModelAndLandingEasesBackThenSwitchesOff()
        {
            Transform model = null;
            TiltByVerticalVelocity tilt = null;
            var jumper = Spawn<MotionAnalyzer>("Jumper", m =>
            {
                model = Child("Model", m.transform);
                tilt = model.gameObject.AddComponent<TiltByVerticalVelocity>();
                // A sample period of 0 makes the motion analyzer measure every frame.
                Set(tilt, "motion", Motion(m.gameObject, 0));
                Set(tilt, "factor", 4f);
                Set(tilt, "factorLerp", 12f);
                Set(tilt, "maxTilt", 10f);
            }).transform;
            EngineLoop.Step(1 / 60f);
            // Tilting stays off until SetActive(true) is called.
            Assert.False(tilt.enabled);

            tilt.SetActive(true);
            for (int frame = 0; frame < 30; frame++)
            {
                // Rising at 5 units/s times factor 4 would give 20°, so the tilt is held at
                // maxTilt 10.
                jumper.position += new Vector3(0, 5 / 60f, 0);
                EngineLoop.Step(1 / 60f);
            }

            Assert.Equal(10, model.localEulerAngles.y, 1);

            tilt.SetActive(false);
            var eased = new List<float>();
            while (tilt.enabled && eased.Count < 60)
            {
                // The rotation is reset every frame so each sample holds only what the component
                // applied in that frame.
                model.localRotation = Quaternion.identity;
                EngineLoop.Step(1 / 60f);
                eased.Add(Mathf.DeltaAngle(0, model.localEulerAngles.y));
            }

            // The first eased frame moves 12 × 1/60 = 0.2 of the way from 10 toward 0, leaving 8.
            // The component switches itself off within 15 to 30 frames.
            Assert.Equal(8, eased[0], 1);
            Assert.InRange(eased.Count, 15, 30);
        }

        // J82: running and turning drive Speed and Direction; disabling zeroes them.
        [Fact]
        public void MovementDrivesSpeedAndDirectionAndDisablingZeroesThem()
        {
            var animation = Spawn<MovementBasedAnimation>("Runner", m =>
            {
                // Lerp rates of 60 per second make Speed and Direction reach their targets almost
                // at once.
                m.motion = Motion(m.gameObject);
                m.speedLerp = 60;
                m.turnLerp = 60;
                m.turnScale = 0.5f;
            });
            var animator = animation.GetComponent<Animator>();
            EngineLoop.Step(1 / 60f);
            for (int frame = 0; frame < 20; frame++)
            {
                // Forward at 3 units/s while turning 1.5° a frame (90°/s). With turnScale 0.5 the
                // expected Direction size is 45.
                animation.transform.position += animation.transform.forward * (3 / 60f);
                animation.transform.Rotate(0, 1.5f, 0);
                EngineLoop.Step(1 / 60f);
            }

            Assert.Equal(3, animator.GetFloat("Speed"), 1);
            // The sign is a JOBS lead, so only the size is checked.
            Assert.Equal(45, Mathf.Abs(animator.GetFloat("Direction")), 1);

            // Disabling zeroes both parameters at once, before any further frame runs.
            animation.enabled = false;
            Assert.Equal((0f, 0f), (animator.GetFloat("Speed"), animator.GetFloat("Direction")));
        }

        // J83: a 4x2 sheet played once shows, steps through its 8 tiles, then hides.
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
            // With scriptControl on, the sheet hides itself on its first frame until Play is
            // called.
            EngineLoop.Step(1 / 8f);
            Assert.False(sheet.gameObject.activeSelf);

            sheet.Play(false);
            var material = sheet.GetComponent<Renderer>().material;
            var tiles = new List<Vector2> { material.mainTextureOffset };
            for (int frame = 0; frame < 7; frame++)
            {
                EngineLoop.Step(1 / 8f);
                tiles.Add(material.mainTextureOffset);
            }

            // Tiles run along a row and then down. Tile i has offset (i mod 4 / 4, i div 4 / 2);
            // for example, tile 5 is at (0.25, 0.5).
            Assert.Equal(Enumerable.Range(0, 8).Select(i => new Vector2(i % 4 / 4f, i / 4 / 2f)), tiles);
            // One frame after the eighth tile, the one-shot play hides the object again.
            EngineLoop.Step(1 / 8f);
            Assert.False(sheet.gameObject.activeSelf);

            sheet.Play(true);
            sheet.Play(true); // played again: one tile a frame, back to the first after the last
            tiles.Clear();
            // Each tile is recorded before the step that follows it. The ninth sample wraps back
            // to tile 0, hence i mod 8 in the row term.
            for (int frame = 0; frame < 9; frame++, EngineLoop.Step(1 / 8f)) tiles.Add(material.mainTextureOffset);
            Assert.Equal(Enumerable.Range(0, 9).Select(i => new Vector2(i % 4 / 4f, i % 8 / 4 / 2f)), tiles);
        }

        // J84: a blink drives the blend shape to 100 and back, again 2 to 6 s later.
        [Fact]
        public void BlinksDriveTheBlendShapeAtRandomIntervals()
        {
            var blinker = Spawn<ShapeKeyAnimator>("Face", s =>
            {
                // The curve rises to 1 at 0.1 s and falls back at 0.2 s. Weights are that value
                // times 100.
                s.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 1), new Keyframe(0.2f, 0));
                s.shapeKeys = new[] { 0 };
                // The next blink is drawn from 2 to 6 s after the last.
                s.animationInterval = new MinMaxSlider(2, 6, 0.1f, 100);
            });
            var skin = blinker.GetComponent<SkinnedMeshRenderer>();
            var weights = new List<float>();
            for (int frame = 0; frame < 400; frame++)
            {
                EngineLoop.Step(1 / 60f);
                weights.Add(skin.GetBlendShapeWeight(0));
            }

            // Collects the frames where the weight first rises above 50, one per blink.
            var blinkStarts = Enumerable.Range(1, weights.Count - 1).Where(i => weights[i] > 50 && weights[i - 1] <= 50).ToList();
            // The first blink starts at once and reaches full weight within the first 15 frames.
            Assert.InRange(weights.Take(15).Max(), 99, 100);
            Assert.Equal(2, blinkStarts.Count);
            // 400 frames is about 6.7 s, which with the seed holds exactly two blinks, 120 to 361
            // frames apart.
            Assert.InRange(blinkStarts[1] - blinkStarts[0], 2 * 60, 6 * 60 + 1);
        }

        // J85: a torque is kicked into the body every 1 to 2 s.
        [Fact]
        public void SwasherKicksTheBodyWithATorqueEachPeriod()
        {
            Rigidbody body = null;
            Spawn<SwishySwasher>("Flag", s =>
            {
                body = s.GetComponent<Rigidbody>();
                body.useGravity = false;
                body.angularDrag = 0;
                body.maxAngularVelocity = 100;
                // With no gravity or drag, each kick adds 5 to the y angular velocity and keeps it
                // there, so the velocity counts the kicks.
                s.torques = new[] { new Vector3(0, 5, 0) };
                s.swishPeriod = new MinMaxSlider(1, 2, 0, 10);
            });

            // With the seed, no kick comes before 0.95 s, one comes by 2.05 s, and a second by
            // 4.05 s.
            EngineLoop.Run(0.95f);
            Assert.Equal(Vector3.zero, body.angularVelocity);
            EngineLoop.Run(1.1f);
            Assert.Equal(new Vector3(0, 5, 0), body.angularVelocity);
            EngineLoop.Run(2);
            Assert.Equal(new Vector3(0, 10, 0), body.angularVelocity);
        }

        // J86: a killed runner is replaced by its ragdoll, posed, announced, moving with it and the blow.
        [Fact]
        public void KilledCharacterIsReplacedByItsRagdollMovingWithItAndTheBlow()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
            // The ragdoll prefab has a single Rigidbody on Hips, whose velocity is checked after
            // the swap.
            var prefab = EngineLoop.CreatePrefab("Grunt Ragdoll");
            Child("Hips", prefab.transform).gameObject.AddComponent<Rigidbody>();
            var box = Fighter("Grunt", c =>
            {
                Motion(c.gameObject);
                var ragdoll = c.gameObject.AddComponent<RagdollOnDeath>();
                ragdoll.ragdollPrefab = prefab;
                // The stat multiplies how much the strike direction pushes the ragdoll.
                ragdoll.strikeDirectionEffectStat = Fixed(3);
            });
            var grunt = box.transform.parent.gameObject;
            grunt.transform.rotation = Quaternion.Euler(0, 90, 0);
            var seen = new RagdollSeen();
            // The listener is registered with the grunt as context, so it only hears ragdoll
            // events for this character.
            EventManager.RegisterListener(seen, grunt);
            // Running at 4 units/s along x for 15 frames gives the motion analyzer a velocity for
            // the ragdoll to inherit.
            for (int frame = 0; frame < 15; frame++)
            {
                grunt.transform.position += new Vector3(4 / 60f, 0, 0);
                EngineLoop.Step(1 / 60f);
            }

            var body = grunt.GetComponent<RagdollOnDeath>().GetRagdoll();
            var blow = Blow(new Vector3(0, 0, 2));
            // The strike kills, and the ragdoll appears active at the grunt's position, facing its
            // 90° heading.
            Assert.True(box.Strike(blow));
            Assert.True(body.activeSelf);
            Near(grunt.transform.position, body.transform.position);
            Near(Vector3.right, body.transform.forward);
            // The event carries the new body and the very strike object that caused the death.
            Assert.Same(body, seen.Event.NewBody);
            Assert.Same(blow, seen.Event.Strike);
            EngineLoop.Step(1 / 60f);
            // The hips keep the 4 units/s of running along x and gain a push of 3 along z from the
            // blow.
            Near(new Vector3(4, 0, 3), body.GetComponentInChildren<Rigidbody>().velocity, 0.01f);
        }

        // J87: a still ragdoll sleeps; a punt wakes and pushes it (not start-kinematic bones); it is put away.
        [Fact]
        public void StillRagdollSleepsAPuntWakesItAndItIsPutAwayAfterSleeping()
        {
            Rigidbody prop = null;
            var sleeper = Spawn<StopRagdollWhenStill>("Ragdoll", s =>
            {
                Motion(s.gameObject);
                var hips = s.gameObject.AddComponent<Rigidbody>();
                hips.useGravity = false;
                hips.drag = 10;
                // The ragdoll sleeps after 0.5 s still and is put away 0.5 s after that.
                s.sleepAfterStill = 0.5f;
                s.destroyAfterSleep = 0.5f;
                s.gameObject.AddComponent<RagdollPunt>().strikeDirectionEffect = 2;
                prop = Child("Prop", s.transform).gameObject.AddComponent<Rigidbody>();
                prop.isKinematic = true;
            });
            var body = sleeper.GetComponent<Rigidbody>();

            // The body has been still from the start, so by 0.7 s it is asleep and kinematic.
            EngineLoop.Run(0.7f);
            Assert.True(body.isKinematic);

            // The punt wakes the body with velocity equal to the direction 3 times
            // strikeDirectionEffect 2, giving 6 along z. The kinematic prop is left unmoved.
            sleeper.GetComponent<RagdollPunt>().Punt(Blow(new Vector3(0, 0, 3)));
            Assert.Equal(new Vector3(0, 0, 6), body.velocity);
            Assert.True(prop.isKinematic && prop.velocity == Vector3.zero);
            // Drag slows the body, but within half a second it has moved more than 0.3 along z.
            EngineLoop.Run(0.5f);
            Assert.True(sleeper.transform.position.z > 0.3f);
            // Once still again, it sleeps and is then deactivated, with its body left kinematic.
            EngineLoop.Run(1.5f);
            Assert.False(sleeper.gameObject.activeSelf);
            Assert.True(body.isKinematic);
        }
    }
}
