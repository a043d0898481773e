using System.Linq;
using Assets.Scripts.Environment;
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
        private const float Dt = 1 / 60f;

        // A box whose top face passes through `top`, tilted to rise by `degrees` toward +z.
        private static BoxCollider Slab(Vector3 top, float degrees = 0, float size = 40)
        {
            var box = new GameObject("Ground").AddComponent<BoxCollider>();
            box.size = new Vector3(size, 1, size);
            box.transform.rotation = Quaternion.Euler(-degrees, 0, 0);
            box.transform.position = top - box.transform.up * 0.5f;
            return box;
        }

        // A character body as the level builds it: controller, ground tester and mover (2 tall, 0.5 radius).
        private static CharacterMover Walker(Vector3 at, System.Action<CharacterMover> more = null) =>
            Spawn<CharacterMover>("Horse", m =>
            {
                m.transform.position = at;
                more?.Invoke(m);
            });

        // Tags a surface as a scene file would: set before the tag component wakes.
        private static void Tag(Component surface, HorseTag tag)
        {
            surface.gameObject.SetActive(false);
            surface.gameObject.AddComponent<CustomTag>().tags = new[] { tag };
            surface.gameObject.SetActive(true);
        }

        // The player as its prefab holds it: input, locomotion and jumps with the helpers they require, on a floor.
        private static Jumps Player()
        {
            Slab(Vector3.zero);
            Spawn<MainControlsHolder>("Controls");
            var view = new GameObject("Camera");
            Jumps jumps = Spawn<Jumps>("Player", j =>
            {
                j.transform.position = new Vector3(0, 1.08f, 0);
                j.GetComponent<MidairTester>().timeToBeConsideredMidair = 0.1f;
                var analyzer = j.gameObject.AddComponent<MotionAnalyzer>();
                Set(analyzer, "samplePeriod", 0.1f);
                j.gameObject.AddComponent<Animator>();
                j.motion = j.gameObject.AddComponent<PlayerLocomotion>();
                j.motion.directionObject = view;
                j.motion.moveSpeedLerp = 60;
                j.powerOverSpeed = AnimationCurve.Linear(0, 1, 20, 1);
                j.longJumpAction.velocity = new Vector2(6, 3);
                j.highJumpAction.velocity = new Vector2(0, 8);
                Set(Child("Body", j.transform).gameObject.AddComponent<TiltByVerticalVelocity>(), "motion", analyzer);
                j.gameObject.AddComponent<UserInput>();
            });
            EngineLoop.Run(0.1f);
            return jumps;
        }

        // J67: motion sampling gives the velocity and turn rate over each sample period.
        [Fact]
        public void AnalyzerReportsVelocityAndTurnRateOnceAPeriodHasPassed()
        {
            var analyzer = Spawn<MotionAnalyzer>("Platform", a => Set(a, "samplePeriod", 0.25f));
            for (int frame = 1; frame <= 20; frame++)
            {
                analyzer.transform.position += new Vector3(2 * Dt, 0, 0);
                analyzer.transform.Rotate(0, 90 * Dt, 0);
                EngineLoop.Step(Dt);
                if (frame == 10)
                {
                    Assert.False(analyzer.PredictionsReady);
                    Assert.Equal(Vector3.zero, analyzer.World.AverageMovePerSecond);
                }
            }

            Assert.True(analyzer.PredictionsReady);
            MotionFrame world = analyzer.Get(true);
            Near(new Vector3(2, 0, 0), world.AverageMovePerSecond, 0.01f);
            Assert.Equal(2, world.AverageFlatMovePerSecond.x, 2);
            Near(Vector3.up, world.AverageRotateAxis, 0.01f);
            Assert.Equal(90, world.AverageRotatePerSecond, 0);
        }

        [Fact]
        public void ParentMotionShowsInTheWorldFrameOnly()
        {
            var rider = Spawn<MotionAnalyzer>("Rider", a => Set(a, "samplePeriod", 0.1f), new GameObject("Cart").transform);
            for (int frame = 0; frame < 8; frame++)
            {
                rider.transform.parent.position += new Vector3(0, 0, 3 * Dt);
                EngineLoop.Step(Dt);
            }

            Near(new Vector3(0, 0, 3), rider.Get(true).AverageMovePerSecond, 0.01f);
            Near(Vector3.zero, rider.Get(false).AverageMovePerSecond);
        }

        // J68: walking off a ledge turns midair after the delay, and landing clears it.
        [Fact]
        public void WalkingOffALedgeGoesMidairAfterTheDelayAndLandingResetsAirTime()
        {
            Slab(Vector3.zero);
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
                left = left < 0 && !controller.isGrounded ? frame : left;
                Assert.True(left >= 0 || !midair.IsMidair);
                wentMidair = wentMidair < 0 && midair.IsMidair ? frame : wentMidair;
                justWent += midair.JustWentMidair ? 1 : 0;
                if (midair.JustLanded)
                {
                    landed = frame;
                    Assert.Equal(0, midair.AirTime);
                }
            }

            Assert.InRange((wentMidair - left) * Dt, 0.1f - Dt, 0.1f + Dt);
            Assert.Equal(1, justWent);
            Assert.True(landed > wentMidair);
            Assert.False(midair.IsMidair);
            Assert.Equal(1.08f, horse.transform.position.y, 2);
        }

        [Fact]
        public void ForcedMidairHoldsOnTheGroundForItsTime()
        {
            Slab(Vector3.zero);
            MidairTester midair = null;
            Walker(new Vector3(0, 1.08f, 0), m => midair = m.gameObject.AddComponent<MidairTester>());
            midair.timeToBeConsideredMidair = 0.1f;
            EngineLoop.Run(0.1f);

            midair.ForceMidairForTime(0.3f);
            Assert.True(midair.IsMidair);
            EngineLoop.Run(0.25f);
            Assert.True(midair.IsMidair);
            EngineLoop.Run(0.1f);
            Assert.False(midair.IsMidair);
        }

        [Fact]
        public void RayTesterGroundsAtOnceOnContactWithItsLayersOnly()
        {
            Slab(Vector3.zero).gameObject.layer = 8;
            Slab(new Vector3(0, 3, 0), size: 2).gameObject.layer = 9;
            var tester = Spawn<RayMidairTester>("Critter", r =>
            {
                r.transform.position = new Vector3(0, 3.2f, 0);
                r.raycastDistance = 0.5f;
                r.characterRadius = 0.3f;
                r.timeToBeConsideredMidair = 0.1f;
                r.layerMask = 1 << 8;
            });

            EngineLoop.Run(0.05f);
            Assert.False(tester.IsMidair);
            EngineLoop.Run(0.1f);
            Assert.True(tester.IsMidair);

            tester.transform.position = new Vector3(0, 0.6f, 0);
            EngineLoop.Step(Dt);
            Assert.False(tester.IsMidair);
            Assert.Equal(0, tester.AirTime);
            Assert.Equal(Dt, tester.GroundTime, 4);
        }

        // J69: a 20° ramp reads as a walkable slope, facing uphill, and the landing is announced.
        [Fact]
        public void LandingOnARampGivesItsSlopeAndFiresTouchedGround()
        {
            Slab(Vector3.zero, 20);
            int touched = 0;
            CharacterMover horse = Walker(new Vector3(0, 1.3f, 0), m => m.GetComponent<FlatGroundTester>().OnTouchedGround += () => touched++);
            var ground = horse.GetComponent<FlatGroundTester>();
            EngineLoop.Run(0.3f);

            Assert.Equal(1, touched);
            Assert.True(ground.OnWalkable);
            Assert.False(ground.OnSlippery);
            Assert.Equal(20, ground.SlopeAngle, 1);
            Assert.Equal(20, ground.ForwardSlopeAngle, 1);
            Near(new Vector3(0, -0.342f, -0.94f), ground.SlopeDirection.normalized, 0.01f);
        }

        [Fact]
        public void SlipperyTagUsesTheSurfaceNormalAndGraceFramesKeepWalkable()
        {
            var slippery = ScriptableObject.CreateInstance<HorseTag>();
            BoxCollider ice = Slab(Vector3.zero);
            Tag(ice, slippery);
            Set(ice.gameObject.AddComponent<SlipperySurface>(), "relativeNormal", new Vector3(0, 0.94f, -0.342f));
            CharacterMover horse = Walker(new Vector3(0, 1.08f, 0), m =>
            {
                var tester = m.GetComponent<FlatGroundTester>();
                tester.slipperyTag = slippery;
                tester.stayWalkableFrames = 2;
            });
            var ground = horse.GetComponent<FlatGroundTester>();
            EngineLoop.Run(0.1f);
            Assert.True(ground.OnSlippery);
            Assert.Equal(20, ground.SlopeAngle, 0);

            horse.SetGravity(false);
            horse.transform.position += Vector3.up * 3;
            EngineLoop.Run(2 * Dt);
            Assert.True(ground.OnSlippery && ground.OnWalkable);
            EngineLoop.Run(2 * Dt);
            Assert.False(ground.OnSlippery || ground.OnWalkable);
            Assert.Equal(0, ground.SlopeAngle);
        }

        // J70: the frame's moves and the gravity-driven velocity go to CharacterController.Move together.
        [Fact]
        public void MoverAppliesTheFramesMovesAndFallsUnderGravity()
        {
            Slab(Vector3.zero);
            CharacterMover horse = Walker(new Vector3(0, 1.08f, 0));
            CharacterMover bird = Walker(new Vector3(10, 5, 0));
            EngineLoop.Run(0.05f);

            horse.AddMove(new Vector3(0, 0, 0.1f));
            EngineLoop.Step(Dt);
            Near(new Vector3(0, 1.08f, 0.1f), horse.transform.position, 0.01f);

            EngineLoop.Run(0.5f - 4 * Dt);
            Assert.Equal(-9.81f * 0.5f, bird.Velocity.y, 2);
            Assert.InRange(bird.transform.position.y, 3.7f, 3.76f);
        }

        [Fact]
        public void GravitySwitchesOffCapsTheFallAndSteepSlopesPullDownhill()
        {
            Slab(Vector3.zero, 60);
            CharacterMover hover = Walker(new Vector3(10, 5, 0));
            CharacterMover capped = Walker(new Vector3(20, 50, 0), m => m.gravityLimit = -3);
            CharacterMover climber = Walker(new Vector3(0, 1.3f, 0));
            EngineLoop.Step(Dt);
            hover.SetGravity(false);
            Assert.Equal(Vector3.zero, hover.Velocity);
            float height = hover.transform.position.y;

            CharacterMover slider = Walker(new Vector3(5, 1.5f, 0));
            for (int frame = 0; frame < 30; frame++)
            {
                float was = slider.transform.position.y;
                climber.AddMove(new Vector3(0, 0, 0.05f));
                EngineLoop.Step(Dt);
                Assert.True(slider.transform.position.y < was, $"stalled at {slider.transform.position}");
            }

            Assert.Equal(height, hover.transform.position.y);
            Assert.Equal(-3 - 9.81f * Dt, capped.Velocity.y, 3);
            Assert.True(climber.OnSlope);
            Assert.True(climber.transform.position.z < -0.2f, $"climbed to {climber.transform.position}");
        }

        // J71: a constant distance curve carries the character forward for maxTime.
        [Fact]
        public void DistanceCurveCarriesTheCharacterForwardUntilMaxTime()
        {
            Slab(Vector3.zero);
            Motion motion = null;
            Walker(new Vector3(0, 1.08f, 0), m =>
            {
                motion = m.gameObject.AddComponent<Motion>();
                motion.maxTime = 1;
                motion.distance.enable = true;
                motion.distance.multiplier = 1;
                motion.distance.curve = AnimationCurve.Linear(0, 5, 1, 5);
            });
            EngineLoop.Step(Dt);

            motion.BeginMotion();
            EngineLoop.Run(0.5f);
            Assert.True(motion.IsAnimating());
            EngineLoop.Run(0.7f);
            Assert.False(motion.IsAnimating());
            Assert.InRange(motion.transform.position.z, 4.9f, 5.15f);
            Assert.Equal(1.08f, motion.transform.position.y, 2);
        }

        [Fact]
        public void HeightAndRotationCurvesLiftAndTurnUntilEndedAndAMissingMoverIsLogged()
        {
            Slab(Vector3.zero);
            Motion motion = null;
            Walker(new Vector3(0, 1.08f, 0), m =>
            {
                motion = m.gameObject.AddComponent<Motion>();
                motion.maxTime = 2;
                motion.height.enable = motion.rotation.enable = true;
                motion.height.multiplier = motion.rotation.multiplier = 1;
                motion.height.curve = AnimationCurve.Linear(0, 12, 2, 12);
                motion.rotation.y = AnimationCurve.Linear(0, 90, 2, 90);
            });
            EngineLoop.Step(Dt);

            motion.BeginMotion();
            EngineLoop.Run(0.5f);
            motion.EndMotionEarly();
            float yaw = motion.transform.eulerAngles.y;
            Assert.InRange(yaw, 44, 47);
            Assert.True(motion.transform.position.y > 4, $"only rose to {motion.transform.position}");
            EngineLoop.Run(0.2f);
            Assert.Equal(yaw, motion.transform.eulerAngles.y);

            Spawn<Motion>("Statue");
            EngineLoop.Step(Dt);
            Assert.Equal(2, Log.Count(l => l == "No CharacterMover found on object Statue"));
        }

        // J72: a strike knocks the character along the blow, flattened, for the length of the curve.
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
                c.events.damagedEvents.AddListener(knock.Knock);
            });
            EngineLoop.Step(Dt);

            Assert.True(box.Strike(new StrikeInfo(null, CharacterFilter.Player, 10, Vector3.zero, new Vector3(1, 0.5f, 0), DamageType.GetDefaultType(), 2, 0)));
            EngineLoop.Run(0.6f);
            Vector3 at = box.transform.parent.position;
            Assert.InRange(at.x, 1.4f, 1.55f);
            Near(new Vector3(at.x, 1.08f, 0), at, 0.01f);
            EngineLoop.Run(0.2f);
            Assert.Equal(at.x, box.transform.parent.position.x, 4);
        }

        // J73: an attack's 0.2 velocity multiplier slows the player to 20 % and forbids jumping until restored.
        [Fact]
        public void LimitedVelocitySlowsThePlayerAndForbidsJumpingUntilRestored()
        {
            Jumps player = Player();
            var effects = player.GetComponent<PhysicalEffects>();
            effects.VelocityMultiplier = 0.2f;
            Assert.True(effects.VelocityIsLimited());
            MainControlsHolder.Controls.gameplay.Move.SetValue(new Vector2(0, 1));
            EngineLoop.Step(Dt);
            float start = player.transform.position.z;
            EngineLoop.Run(0.5f);
            Assert.Equal(0.7f, player.transform.position.z - start, 1);

            MainControlsHolder.Controls.gameplay.Jump.Press();
            Assert.False(player.IsInJump);
            MainControlsHolder.Controls.gameplay.Jump.Release();

            effects.VelocityMultiplier = 1;
            Assert.False(effects.VelocityIsLimited());
            EngineLoop.Step(Dt);
            start = player.transform.position.z;
            EngineLoop.Run(0.5f);
            Assert.Equal(3.5f, player.transform.position.z - start, 1);
            MainControlsHolder.Controls.gameplay.Jump.Press();
            Assert.True(player.IsInJump);
        }

        // J74: a weapon eases toward its hand mount, and snaps to it during an infinite follow.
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
            Near(new Vector3(0.6f, 0, 0), sword.transform.position);
            Assert.Equal(9, Quaternion.Angle(Quaternion.identity, sword.transform.rotation), 1);

            hand.position = new Vector3(0, 3, 0);
            sword.StartInfiniteFollow();
            EngineLoop.Step(Dt);
            Near(hand.position, sword.transform.position);
            Assert.Equal(0, Quaternion.Angle(hand.rotation, sword.transform.rotation), 1);

            sword.EndInfiniteFollow();
            hand.position = new Vector3(0, 13, 0);
            EngineLoop.Step(Dt);
            Near(new Vector3(0, 4, 0), sword.transform.position);
        }

        // J75: stepping onto a 15° ramp eases the model's tilt to the ramp and keeps its heading.
        [Fact]
        public void ModelEasesItsTiltOntoARampAndKeepsItsYaw()
        {
            Slab(new Vector3(0, 0, -20), size: 10);
            BoxCollider ramp = Slab(new Vector3(0, 0, 20), 15, 10);
            var model = Spawn<TiltToGround>("Creature", t =>
            {
                t.transform.position = new Vector3(0, 0, -20);
                t.transform.rotation = Quaternion.Euler(0, 30, 0);
                t.yOffset = 1;
                t.maxDistance = 3;
                t.maxAngleFromUp = 40;
            });
            EngineLoop.Step(Dt);
            Near(Vector3.up, model.transform.up);

            model.transform.position = new Vector3(0, 0, 20);
            EngineLoop.Step(Dt);
            Assert.InRange(Vector3.Angle(Vector3.up, model.transform.up), 0.5f, 3);
            EngineLoop.Run(0.6f);
            Assert.InRange(Vector3.Angle(ramp.transform.up, model.transform.up), 0, 2.5f);
            Assert.Equal(30, model.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void TaggedOrTooSteepGroundGivesNoTilt()
        {
            var flatOnly = ScriptableObject.CreateInstance<HorseTag>();
            Tag(Slab(new Vector3(0, 0, 0), 15, 10), flatOnly);
            Slab(new Vector3(0, 0, 20), 50, 10);
            var model = Spawn<TiltToGround>("Creature", t =>
            {
                t.yOffset = 1;
                t.maxDistance = 3;
                t.maxAngleFromUp = 40;
                t.noTiltTag = flatOnly;
            });

            EngineLoop.Run(0.2f);
            Near(Vector3.up, model.transform.up);
            model.transform.position = new Vector3(0, 0, 20);
            EngineLoop.Run(0.2f);
            Near(Vector3.up, model.transform.up);
        }

        // J76: two overlapping enemies are pushed apart each frame, on the strength's axes only.
        [Fact]
        public void OverlappingEnemiesArePushedApart()
        {
            Repeller Enemy(float x) => Spawn<Repeller>("Enemy", r =>
            {
                r.gameObject.layer = 9;
                r.gameObject.AddComponent<SphereCollider>();
                r.transform.position = new Vector3(x, 0, 0);
                Set(r, "layerMask", (LayerMask)(1 << 9));
                Set(r, "strength", new Vector3(1, 0, 1));
                Set(r, "radius", 2f);
            });
            Repeller a = Enemy(0), b = Enemy(1);

            EngineLoop.Step(Dt);
            Assert.InRange(a.transform.position.x, -0.06f, -0.04f);
            Assert.InRange(b.transform.position.x, 1.04f, 1.06f);
            Assert.Equal(0, a.transform.position.y);
        }

        [Fact]
        public void RepellerIgnoresOtherLayersItsIgnoredColliderAndCentresBeyondItsRadius()
        {
            var lone = Spawn<Repeller>("Enemy", r =>
            {
                r.gameObject.layer = 9;
                Set(r, "ignoreCollider", r.gameObject.AddComponent<SphereCollider>());
                Set(r, "layerMask", (LayerMask)(1 << 9));
                Set(r, "strength", Vector3.one);
                Set(r, "radius", 2f);
            });
            new GameObject("Rock").AddComponent<SphereCollider>().transform.position = new Vector3(0.5f, 0, 0);
            var far = new GameObject("Far Enemy") { layer = 9 }.AddComponent<SphereCollider>();
            far.transform.position = new Vector3(0, 0, 2.3f);

            EngineLoop.Run(0.1f);
            Assert.Equal(Vector3.zero, lone.transform.position);
        }

        // J77: an AimTarget on the chest is what aimers resolve a character to, not the feet pivot.
        [Fact]
        public void AimersResolveACharacterToItsChestMarker()
        {
            var horse = new GameObject("Horse");
            horse.transform.position = new Vector3(3, 0, 0);
            Transform chest = Child("Chest", horse.transform);
            chest.localPosition = new Vector3(0, 1.5f, 0.4f);
            chest.gameObject.AddComponent<AimTarget>();

            Assert.Equal(new Vector3(3, 1.5f, 0.4f), new GetAimTarget().Invoke(horse));
        }

        // J78: a pushed stick marks the player as in motion, so Jump dodges forward.
        [Fact]
        public void PushedStickMakesJumpADodge()
        {
            Jumps player = Player();
            MainControlsHolder.Controls.gameplay.Move.SetValue(new Vector2(0, 1));
            EngineLoop.Run(0.1f);
            Assert.True(player.GetComponent<MotionInfo>().InMotion);

            MainControlsHolder.Controls.gameplay.Jump.Press();
            Assert.True(player.IsInJump);
            Vector3 velocity = player.GetComponent<CharacterMover>().Velocity;
            Assert.Equal(6, velocity.z, 1);
            Assert.InRange(velocity.y, 2.5f, 3);
        }

        [Fact]
        public void BarelyTouchedStickLeavesJumpAHighJump()
        {
            Jumps player = Player();
            MainControlsHolder.Controls.gameplay.Move.SetValue(new Vector2(0, 0.05f));
            EngineLoop.Run(0.1f);
            Assert.False(player.GetComponent<MotionInfo>().InMotion);

            MainControlsHolder.Controls.gameplay.Jump.Press();
            Assert.True(player.IsInJump);
            Vector3 velocity = player.GetComponent<CharacterMover>().Velocity;
            Assert.Equal(0, velocity.z, 1);
            Assert.InRange(velocity.y, 7.5f, 8);
        }
    }
}
