/*
 * Exercises character motion: ground and midair detection, the mover's gravity and slopes,
 * scripted motions, knockback, velocity limits, following, tilting, repelling, aiming and the
 * assembled player's jumps. Slab builds static ground boxes and Walker spawns a character body at
 * a point. Scripted adds a Motion to such a body, and Player assembles a full player on a floor
 * and lets it settle for 0.1 s. Every test advances time in sixtieth-of-a-second engine steps, so
 * expected distances and timings are rates multiplied by those frames.
 */
using Assets.Scripts.Flow.Character.Attacking;
using Assets.Scripts.GameCharacter.CharacterPhysics;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Transformation.MotionCurves;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Player.Movement;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MotionTests : EngineTest
    {
        /// <summary>
        /// One frame of 1/60 s; the tests multiply their per-second rates by it.
        /// </summary>
        private const float Dt = 1 / 60f;

        // A box whose top face passes through `top`, rising by `degrees` toward +z.
        private static BoxCollider Slab(Vector3 top, float degrees = 0, float size = 40)
        {
            var box = new GameObject("Ground").AddComponent<BoxCollider>();
            box.size = new Vector3(size, 1, size);
            // Rotating by −degrees about x tilts the top upward toward +z. Moving down half a unit
            // along the rotated up puts the centre of the 1-thick box's top face at top.
            box.transform.rotation = Quaternion.Euler(-degrees, 0, 0);
            box.transform.position = top - box.transform.up * 0.5f;
            return box;
        }

        // A character body: controller, ground tester and mover (2 tall, 0.5 radius).
        private static CharacterMover Walker(Vector3 at, System.Action<CharacterMover> more = null) =>
            Spawn<CharacterMover>("Horse", m =>
            {
                // The position is set before the extra callback runs, so components added there
                // start at the final spot.
                m.transform.position = at;
                more?.Invoke(m);
            });

        // A character with a scripted motion of the given length and curves.
        private static Motion Scripted(Vector3 at, float maxTime, System.Action<Motion> curves)
        {
            Motion motion = null;
            Walker(at, m =>
            {
                // The Motion reaches the caller through this captured variable, which is set
                // inside the spawn callback.
                motion = m.gameObject.AddComponent<Motion>();
                motion.maxTime = maxTime;
                curves(motion);
            });
            return motion;
        }

        // The player as its prefab holds it (input, locomotion, jumps and their helpers), on a floor.
        private static Jumps Player()
        {
            Slab(Vector3.zero);
            Spawn<MainControlsHolder>("Controls");
            Jumps jumps = Spawn<Jumps>("Player", j =>
            {
                // Just above the floor at y 0, the same height Walker characters use to stand on a
                // slab.
                j.transform.position = new Vector3(0, 1.08f, 0);
                // A 0.1 s delay before the player counts as midair, matching the ledge test.
                j.GetComponent<MidairTester>().timeToBeConsideredMidair = 0.1f;
                var analyzer = Set(j.gameObject.AddComponent<MotionAnalyzer>(), "samplePeriod", 0.1f);
                j.gameObject.AddComponent<Animator>();
                j.motion = j.gameObject.AddComponent<PlayerLocomotion>();
                j.motion.directionObject = new GameObject("Camera");
                j.motion.moveSpeedLerp = 60;
                // A flat curve of 1 keeps jump power the same at every speed from 0 to 20.
                j.powerOverSpeed = AnimationCurve.Linear(0, 1, 20, 1);
                // Long jump is 6 forward and 3 up; high jump is 8 straight up. The theory test
                // expects exactly these.
                j.longJumpAction.velocity = new Vector2(6, 3);
                j.highJumpAction.velocity = new Vector2(0, 8);
                Set(Child("Body", j.transform).gameObject.AddComponent<TiltByVerticalVelocity>(), "motion", analyzer);
                j.gameObject.AddComponent<UserInput>();
            });
            // 0.1 s lets the player settle onto the floor before any input.
            EngineLoop.Run(0.1f);
            return jumps;
        }

        // J67: motion sampling gives the velocity and turn rate over each sample period.
        [Fact]
        public void AnalyzerReportsVelocityAndTurnRateOnceAPeriodHasPassed()
        {
            Transform deck = null;
            // The analyzer samples a Deck child every 0.25 s.
            var analyzer = Spawn<MotionAnalyzer>("Platform", a => Set(Set(a, "samplePeriod", 0.25f), "targetTransform", deck = Child("Deck", a.transform)));
            for (int frame = 1; frame <= 20; frame++)
            {
                // Each frame moves the deck at 2 u/s along x and turns it at 90 °/s about y.
                deck.position += new Vector3(2 * Dt, 0, 0);
                deck.Rotate(0, 90 * Dt, 0);
                EngineLoop.Step(Dt);
                // After 10 frames, about 0.17 s, a full 0.25 s period has not yet passed.
                if (frame == 10)
                {
                    Assert.False(analyzer.PredictionsReady);
                }
            }

            Assert.True(analyzer.PredictionsReady);
            MotionFrame world = analyzer.Get(true);
            // Averaged over a period, the samples give 2 u/s along x and 90 °/s about +y.
            Near(new Vector3(2, 0, 0), world.AverageMovePerSecond, 0.01f);
            Assert.Equal(2, world.AverageFlatMovePerSecond.x, 2);
            Near(Vector3.up, world.AverageRotateAxis, 0.01f);
            Assert.Equal(90, world.AverageRotatePerSecond, 0);
            Time.timeScale = 0; // paused, a zero period gives zero intervals, which are skipped
            var paused = Spawn<MotionAnalyzer>("Paused");
            EngineLoop.Step(Dt);
            Near(Vector3.zero, paused.World.AverageMovePerSecond);
        }

        // J68: off a ledge, midair comes after the delay and landing clears it; a forced midair lasts its time.
        [Fact]
        public void WalkingOffALedgeGoesMidairAfterTheDelayAndLandingResetsAirTime()
        {
            Slab(Vector3.zero);
            // A 2-wide block with its top at y 1. The walker starts on it and walks off its +z
            // edge at 4 u/s.
            Slab(Vector3.up, size: 2);
            MidairTester midair = null;
            CharacterMover horse = Walker(new Vector3(0, 2.08f, 0), m => midair = m.gameObject.AddComponent<MidairTester>());
            midair.timeToBeConsideredMidair = 0.1f;
            var controller = horse.GetComponent<CharacterController>();
            int left = -1, wentMidair = -1, justWent = 0, landed = -1;
            for (int frame = 0; frame < 90 && landed < 0; frame++)
            {
                horse.AddMove(new Vector3(0, 0, 4 * Dt));
                EngineLoop.Step(Dt);
                // left and wentMidair keep the first frame each became true; a landing ends the
                // loop.
                left = left < 0 && !controller.isGrounded ? frame : left;
                wentMidair = wentMidair < 0 && midair.IsMidair ? frame : wentMidair;
                justWent += midair.JustWentMidair ? 1 : 0;
                if (midair.JustLanded)
                {
                    landed = frame;
                    Assert.Equal(0, midair.AirTime);
                }
            }

            // IsMidair follows leaving the ground by the 0.1 s delay, within one frame either way,
            // and JustWentMidair fires exactly once.
            Assert.InRange((wentMidair - left) * Dt, 0.1f - Dt, 0.1f + Dt);
            Assert.Equal(1, justWent);
            Assert.True(landed > wentMidair);

            // A forced midair lasts 0.3 s: still set at 0.25 s and cleared by 0.35 s.
            midair.ForceMidairForTime(0.3f);
            EngineLoop.Run(0.25f);
            Assert.True(midair.IsMidair);
            EngineLoop.Run(0.1f);
            Assert.False(midair.IsMidair);
            midair.timeToBeConsideredMidair = 0; // standing still never reads as midair
            for (int frame = 0; frame < 3; frame++, EngineLoop.Step(Dt)) Assert.False(midair.IsMidair);
        }

        // J69: a 20° ramp reads as a walkable slope, facing uphill, and the landing is announced.
        [Fact]
        public void LandingOnARampGivesItsSlopeAndFiresTouchedGround()
        {
            Slab(Vector3.zero, 20);
            int touched = 0;
            // Starts 1.3 u above the ramp's centre, drops onto it and touches ground once.
            CharacterMover horse = Walker(new Vector3(0, 1.3f, 0), m => m.GetComponent<FlatGroundTester>().OnTouchedGround += () => touched++);
            var ground = horse.GetComponent<FlatGroundTester>();
            EngineLoop.Run(0.3f);

            Assert.Equal(1, touched);
            Assert.True(ground.OnWalkable);
            Assert.Equal(20, ground.SlopeAngle, 1);
            // On a ramp rising toward +z, forward faces uphill, so both the slope and the forward
            // slope read 20°.
            Assert.Equal(20, ground.ForwardSlopeAngle, 1);
        }

        // J70: moves and gravity go to the controller; gravity can be off or capped; steep slopes pull downhill.
        [Fact]
        public void MoverAppliesTheFramesMovesAndFallsUnderGravity()
        {
            Slab(Vector3.zero);
            // A 60° slab far to the side, used for the climber.
            Slab(new Vector3(100, 0, 0), 60);
            CharacterMover horse = Walker(new Vector3(0, 1.08f, 0));
            CharacterMover bird = Walker(new Vector3(10, 5, 0));
            CharacterMover hover = Walker(new Vector3(-10, 5, 0));
            // Starts high enough to reach its −3 gravity limit during the test.
            CharacterMover capped = Walker(new Vector3(-15, 50, 0), m => m.gravityLimit = -3);
            CharacterMover climber = Walker(new Vector3(100, 1.3f, 0));
            EngineLoop.Step(Dt);
            // Gravity is turned off after one frame; velocity then reads zero and the height stays
            // fixed.
            hover.SetGravity(false);
            Assert.Equal(Vector3.zero, hover.Velocity);
            float height = hover.transform.position.y;

            horse.AddMove(new Vector3(0, 0, 0.1f));
            climber.AddMove(new Vector3(0, 0, 0.05f));
            EngineLoop.Step(Dt);
            // A move of 0.1 along z is applied in full within one frame on flat ground, with the
            // height unchanged.
            Near(new Vector3(0, 1.08f, 0.1f), horse.transform.position, 0.01f);
            // Together with the two steps before, this makes 30 steps, or 0.5 s.
            for (int frame = 2; frame < 30; frame++)
            {
                climber.AddMove(new Vector3(0, 0, 0.05f));
                EngineLoop.Step(Dt);
            }

            // After 0.5 s of free fall the bird's velocity is −9.81 × 0.5 ≈ −4.9.
            Assert.Equal(-9.81f * 0.5f, bird.Velocity.y, 2);
            Assert.InRange(bird.transform.position.y, 3.7f, 3.76f);
            Assert.Equal(height, hover.transform.position.y);
            // The capped body's velocity is −3 plus one frame of gravity: −3 − 9.81/60 ≈ −3.164.
            Assert.Equal(-3 - 9.81f * Dt, capped.Velocity.y, 3);
            Assert.True(climber.OnSlope);
            // Although it pushes +z by 0.05 each frame, the steep slope's pull carries the climber
            // downhill to negative z.
            Assert.True(climber.transform.position.z < -0.1f, $"climbed to {climber.transform.position}");
        }

        // J71: a distance curve of 5 carries 5 u in maxTime 1; height and rotation curves lift and turn until ended.
        [Fact]
        public void DistanceCurveCarriesTheCharacterForwardUntilMaxTime()
        {
            Slab(Vector3.zero);
            Motion runner = Scripted(new Vector3(0, 1.08f, 0), 1, m =>
            {
                // A constant curve of 5 times a multiplier of 1, over a maxTime of 1 s, carries
                // the runner 5 u forward.
                m.distance.enable = true;
                m.distance.multiplier = 1;
                m.distance.curve = AnimationCurve.Linear(0, 5, 1, 5);
            });
            Motion jumper = Scripted(new Vector3(10, 1.08f, 0), 2, m =>
            {
                m.height.enable = m.rotation.enable = true;
                m.height.multiplier = m.rotation.multiplier = 1;
                // Height 12 and yaw 90 per second over 2 s. After 0.5 s the yaw is about 45° and
                // the height is above 4.
                m.height.curve = AnimationCurve.Linear(0, 12, 2, 12);
                m.rotation.y = AnimationCurve.Linear(0, 90, 2, 90);
            });
            // A Motion with no CharacterMover logs an error instead of moving.
            Spawn<Motion>("Statue");
            EngineLoop.Step(Dt);
            Assert.Contains("No CharacterMover found on object Statue", Log);

            runner.BeginMotion();
            jumper.BeginMotion();
            EngineLoop.Run(0.5f);
            Assert.True(runner.IsAnimating());
            // Ending early freezes the yaw, which then stays the same through the next 0.7 s.
            jumper.EndMotionEarly();
            float yaw = jumper.transform.eulerAngles.y;
            Assert.InRange(yaw, 44, 47);
            Assert.True(jumper.transform.position.y > 4, $"only rose to {jumper.transform.position}");
            EngineLoop.Run(0.7f);
            Assert.Equal(yaw, jumper.transform.eulerAngles.y);
            // By 1.2 s the runner's 1 s motion has ended about 5 u along z, still at floor height.
            Assert.False(runner.IsAnimating());
            Assert.InRange(runner.transform.position.z, 4.9f, 5.15f);
            Assert.Equal(1.08f, runner.transform.position.y, 2);
        }

        // J72: a strike knocks the character along the flattened blow for the length of the curve.
        [Fact]
        public void StrikeKnocksTheCharacterAlongTheBlowUntilTheCurveEnds()
        {
            Slab(Vector3.zero);
            CharacterHitBox box = Fighter("Grunt", c =>
            {
                c.transform.position = new Vector3(0, 1.08f, 0);
                var knock = c.gameObject.AddComponent<Knockback>();
                knock.distanceOverTime = AnimationCurve.Linear(0, 1, 0.5f, 0);
                knock.scale = new Vector2(1, 3);
                // Knock is called through the fighter's damaged events.
                c.events.damagedEvents.AddListener(knock.Knock);
            });
            EngineLoop.Step(Dt);

            // The blow points along x and upward; the character is moved along x only, and its
            // height stays at 1.08.
            Assert.True(box.Strike(new StrikeInfo(null, CharacterFilter.Player, 10, Vector3.zero, new Vector3(1, 0.5f, 0), DamageType.GetDefaultType(), 2, 0)));
            EngineLoop.Run(0.6f);
            Vector3 at = box.transform.parent.position;
            Assert.InRange(at.x, 1.4f, 1.55f);
            Near(new Vector3(at.x, 1.08f, 0), at, 0.01f);
            // Once the 0.5 s curve is over, the character stays where it stopped.
            EngineLoop.Run(0.2f);
            Assert.Equal(at.x, box.transform.parent.position.x, 4);
        }

        // J73: a 0.2 velocity multiplier slows the player to 20 % and forbids jumping until restored.
        [Fact]
        public void LimitedVelocitySlowsThePlayerAndForbidsJumpingUntilRestored()
        {
            Jumps player = Player();
            var effects = player.GetComponent<PhysicalEffects>();
            effects.VelocityMultiplier = 0.2f;
            MainControlsHolder.Controls.gameplay.Move.SetValue(new Vector2(0, 1));
            EngineLoop.Step(Dt);
            float start = player.transform.position.z;
            EngineLoop.Run(0.5f);
            // At 20 % speed, half a second of forward input covers about 0.7 u.
            Assert.Equal(0.7f, player.transform.position.z - start, 1);

            // Jump is refused while velocity is limited, and accepted again once the multiplier is
            // back to 1.
            MainControlsHolder.Controls.gameplay.Jump.Press();
            Assert.False(player.IsInJump);
            MainControlsHolder.Controls.gameplay.Jump.Release();

            effects.VelocityMultiplier = 1;
            MainControlsHolder.Controls.gameplay.Jump.Press();
            Assert.True(player.IsInJump);
        }

        // J74: a weapon eases toward its hand mount and snaps to it during an infinite follow.
        [Fact]
        public void WeaponEasesTowardTheHandAndSnapsDuringInfiniteFollow()
        {
            var hand = new GameObject("Hand Mount").transform;
            hand.position = new Vector3(6, 0, 0);
            hand.rotation = Quaternion.Euler(0, 90, 0);
            var sword = Spawn<FollowTransform>("Sword", f =>
            {
                f.target = hand;
                f.positionSpeed = 6;
                f.rotationSpeed = 6;
            });

            EngineLoop.Step(Dt);
            // Speed 6 times a frame of 1/60 closes 0.1 of the gap: 0.6 of the 6 u distance and 9
            // of the 90°.
            Near(new Vector3(0.6f, 0, 0), sword.transform.position);
            Assert.Equal(9, Quaternion.Angle(Quaternion.identity, sword.transform.rotation), 1);

            hand.position = new Vector3(0, 3, 0);
            // Infinite follow puts the sword exactly on the hand by the next frame.
            sword.StartInfiniteFollow();
            EngineLoop.Step(Dt);
            Near(hand.position, sword.transform.position);
        }

        // J75: on a 15° ramp the model eases its tilt to it, keeping its yaw; tagged or too steep ground gives no tilt.
        [Fact]
        public void ModelEasesItsTiltOntoARampAndKeepsItsYaw()
        {
            var flatOnly = ScriptableObject.CreateInstance<HorseTag>();
            Slab(new Vector3(0, 0, -20), size: 10);
            BoxCollider ramp = Slab(new Vector3(0, 0, 20), 15, 10);
            GameObject tagged = Slab(new Vector3(0, 0, 40), 15, 10).gameObject;
            // The slab is deactivated while the tag component is added and its tags set, so the
            // tags are in place when it is reactivated.
            tagged.SetActive(false);
            tagged.AddComponent<CustomTag>().tags = new[] { flatOnly };
            tagged.SetActive(true);
            // A 50° slab, steeper than maxAngleFromUp of 40.
            Slab(new Vector3(0, 0, 60), 50, 10);
            var model = Spawn<TiltToGround>("Creature", t =>
            {
                t.transform.position = new Vector3(0, 0, -20);
                t.transform.rotation = Quaternion.Euler(0, 30, 0);
                t.yOffset = 1;
                t.maxDistance = 3;
                t.maxAngleFromUp = 40;
                t.noTiltTag = flatOnly;
            });
            // The flat floor, the tagged ramp and the too-steep slab all leave the model upright.
            foreach (float z in new[] { -20f, 40, 60 })
            {
                model.transform.position = new Vector3(0, 0, z);
                EngineLoop.Run(0.2f);
                Near(Vector3.up, model.transform.up);
            }

            model.transform.position = new Vector3(0, 0, 20);
            EngineLoop.Step(Dt);
            // One frame eases only 0.5–3° onto the 15° ramp. After 0.6 s the model is within 2.5°
            // of it, and its 30° yaw is kept.
            Assert.InRange(Vector3.Angle(Vector3.up, model.transform.up), 0.5f, 3);
            EngineLoop.Run(0.6f);
            Assert.InRange(Vector3.Angle(ramp.transform.up, model.transform.up), 0, 2.5f);
            Assert.Equal(30, model.transform.eulerAngles.y, 1);
        }

        // J76: two overlapping enemies are pushed apart each frame.
        [Fact]
        public void OverlappingEnemiesArePushedApart()
        {
            Repeller Enemy(float x) => Spawn<Repeller>("Enemy", r =>
            {
                r.gameObject.layer = 9;
                r.gameObject.AddComponent<SphereCollider>();
                r.transform.position = new Vector3(x, 0, 0);
                // Only layer 9 is checked, and both enemies sit on it within radius 2 of each
                // other.
                Set(r, "layerMask", (LayerMask)(1 << 9));
                Set(r, "strength", new Vector3(1, 0, 1));
                Set(r, "radius", 2f);
            });
            Repeller a = Enemy(0), b = Enemy(1);

            EngineLoop.Step(Dt);
            // One frame pushes each enemy about 0.05 u away from the other along x.
            Assert.InRange(a.transform.position.x, -0.06f, -0.04f);
            Assert.InRange(b.transform.position.x, 1.04f, 1.06f);
        }

        // J77: aimers resolve a character to the AimTarget on its chest, not the feet pivot.
        [Fact]
        public void AimersResolveACharacterToItsChestMarker()
        {
            var horse = new GameObject("Horse");
            horse.transform.position = new Vector3(3, 0, 0);
            Transform chest = Child("Chest", horse.transform);
            chest.localPosition = new Vector3(0, 1.5f, 0.4f);
            chest.gameObject.AddComponent<AimTarget>();

            // The chest marker's world position is (3, 0, 0) + (0, 1.5, 0.4), not the pivot at the
            // feet.
            Assert.Equal(new Vector3(3, 1.5f, 0.4f), new GetAimTarget().Invoke(horse));
        }

        // J78: a pushed stick sets the player in motion, so Jump dodges; a barely touched one leaves a high jump.
        [Theory]
        [InlineData(1, true, 6, 3)]
        [InlineData(0.05f, false, 0, 8)]
        public void PushedStickMakesJumpADodge(float stick, bool inMotion, float forward, float up)
        {
            Jumps player = Player();
            MainControlsHolder.Controls.gameplay.Move.SetValue(new Vector2(0, stick));
            EngineLoop.Run(0.1f);
            // A stick of 1 puts the player in motion; 0.05 does not.
            Assert.Equal(inMotion, player.GetComponent<MotionInfo>().InMotion);

            // In motion, Jump becomes the long jump, 6 forward and 3 up; otherwise it is the high
            // jump, 8 up. The vertical check accepts up to half a unit below these values.
            MainControlsHolder.Controls.gameplay.Jump.Press();
            Assert.True(player.IsInJump);
            Vector3 velocity = player.GetComponent<CharacterMover>().Velocity;
            Assert.Equal(forward, velocity.z, 1);
            Assert.InRange(velocity.y, up - 0.5f, up);
        }
    }
}
