/*
 * Checks visual-effect components by spawning each one with its fields injected and stepping the
 * engine loop. The tests then assert on transforms, materials, lights, line renderers and
 * post-processing settings. A seeded random state keeps the flicker and noise checks repeatable.
 * PostCamera builds the shared camera setup for the post-processing tests. The last two tests
 * route a StrikeInfo through a character hit box to trigger ragdoll sparks and HUD damage arrows.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Player;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Effects;
using Assets.Scripts.Effects.Post;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class EffectsTests : EngineTest
    {
        public EffectsTests()
        {
            // A fixed seed makes the random-driven values in the flicker and noise tests the same
            // on every run.
            UnityEngine.Random.InitState(7);
        }

        // The camera of the level with its post-processing profile asset, known to GlobalRequirements.
        private static PostProcessingProfile PostCamera<T>(out T effect, System.Action<T> setup = null) where T : Component
        {
            // A fresh profile asset on each call keeps the tests from sharing exposure or bloom
            // values.
            var profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            effect = Spawn<T>("Main Camera", e =>
            {
                e.gameObject.AddComponent<PostProcessingBehaviour>().profile = profile;
                setup?.Invoke(e);
            });
            GameObject camera = effect.gameObject;
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera;
                g.checkForErrors = false;
            });
            // One step lets the spawned components run their first frame before the caller reads
            // the profile.
            EngineLoop.Step(1 / 60f);
            return profile;
        }

        [Fact]
        public void SquishStretchesTheAimerWhileTheVisualKeepsItsFacing()
        {
            Transform aimer = null;
            Transform visual = null;
            var squish = Spawn<DirectionalSquish>("Slime", s =>
            {
                aimer = Child("Aimer", s.transform);
                visual = Child("Visual", aimer);
                Set(s, "aimer", aimer);
                Set(s, "visual", visual);
            });

            // Stretching by 1.5 along up turns the aimer to face up and scales its local z to 1.5.
            // The asserted position of 0.25 above the origin is half of the 0.5 extra length. The
            // visual child is counter-rotated, so its world forward stays Vector3.forward.
            squish.SetScale(Vector3.up, 1.5f);
            Near(Vector3.up, aimer.forward);
            Near(new Vector3(0, 0.25f, 0), aimer.position);
            Assert.Equal(new Vector3(1, 1, 1.5f), aimer.localScale);
            Near(Vector3.forward, visual.forward);
        }

        [Fact]
        public void PooledExplosionPlaysWhereLoadedAndReturnsWhenItsParticlesDie()
        {
            ParticleSystem sparks = null;
            var explosion = Spawn<ExploderController>("Explosion", e =>
            {
                sparks = Child("Sparks", e.transform).gameObject.AddComponent<ParticleSystem>();
                ParticleSystem.MainModule main = sparks.main;
                main.loop = false;
                main.duration = 1;
            });
            // The controller deactivates its own object as it starts, so it waits inactive until
            // the pool loads it.
            Assert.False(explosion.gameObject.activeSelf);
            var pool = new Pool<ExploderController>(0.5f);
            pool.AddObject(explosion);

            // Loading places the explosion at the given point and plays its sparks. The sparks are
            // non-looping with a one-second duration, so three seconds of loop time is enough for
            // them to die and the object to return to the pool.
            pool.LoadActiveObject(new Vector3(2, 0, 3), Vector3.right);
            Assert.True(explosion.gameObject.activeSelf && sparks.isPlaying && explosion.IsActive());
            Assert.Equal(new Vector3(2, 0, 3), explosion.transform.position);
            EngineLoop.Run(3);
            Assert.False(explosion.IsActive());
            Assert.False(explosion.gameObject.activeSelf);
            Assert.True(pool.HasAvailableObjects);
        }

        [Fact]
        public void FlickeringLightWandersInItsRangeAndSwitchesOffByFading()
        {
            var torch = Spawn<LightController>("Torch", l =>
            {
                l.shouldFlicker = true;
                l.flareMultiplier = 2;
                l.gameObject.AddComponent<LensFlare>();
            });
            var light = torch.GetComponent<Light>();
            // The lamp does not flicker, so 2.5 s later its intensity must still be exactly the
            // 1.5 it was given.
            Light lamp = Spawn<LightController>("Lamp", l => l.GetComponent<Light>().intensity = 1.5f).GetComponent<Light>();
            EngineLoop.Run(2.5f);
            Assert.Equal(1.5f, lamp.intensity);

            var seen = new List<float>();
            for (int i = 0; i < 30; i++)
            {
                EngineLoop.Step(1 / 60f);
                seen.Add(light.intensity);
                // flareMultiplier is 2, so the lens flare brightness must track twice the light's
                // intensity on every frame.
                Assert.Equal(2 * light.intensity, torch.GetComponent<LensFlare>().brightness, 5);
            }

            // Over 30 frames the flicker must stay between 0.1 and 0.8 and produce more than ten
            // different values, so a light that is merely constant or stepping fails.
            Assert.All(seen, i => Assert.InRange(i, 0.1f, 0.8f));
            Assert.True(seen.Distinct().Count() > 10);

            torch.SwitchOff();
            lamp.GetComponent<LightController>().SwitchOff();
            EngineLoop.Step(1 / 60f);
            // Switching off fades the light rather than cutting it. After one frame both lights
            // are still lit and the lamp has dropped only a little from 1.5.
            Assert.True(torch.gameObject.activeSelf && light.intensity > 0 && lamp.intensity > 1.4f);
            // After 2.5 s the fade has finished: both objects are deactivated and the torch is at
            // zero.
            EngineLoop.Run(2.5f);
            Assert.False(torch.gameObject.activeSelf || lamp.gameObject.activeSelf);
            Assert.Equal(0, light.intensity);
        }

        [Fact]
        public void WireBallDrawsEveryWireFromTheCentreInOneStrip()
        {
            var ball = Spawn<LineBall>("Ball", b =>
            {
                b.gameObject.AddComponent<LineRenderer>();
                b.RadiusMin = 1;
                b.RadiusMax = 2;
                b.LiveRadiusMultiplier = 1;
                b.Subdivisions = 5;
                b.LineCount = 4;
                b.PerlinSpeed = 1;
                b.PerlinMagnitude = 0.2f;
                b.PerlinSeparation = 1;
                b.PerlinWeightOverLine = AnimationCurve.Linear(0, 0, 1, 1);
            });
            EngineLoop.Step(1 / 60f);

            var lines = ball.GetComponent<LineRenderer>();
            // Four lines of five subdivisions each make one strip of 4 × 5 = 20 positions. Wire w
            // occupies indices 5w to 5w + 4.
            Assert.Equal(20, lines.positionCount);
            for (int wire = 0; wire < 4; wire++)
            {
                Assert.Equal(Vector3.zero, lines.GetPosition(wire * 5));
                // Each wire starts at the centre, and its last point lies within a radius of 0.8 ×
                // 2 + 0.2 = 1.8.
                Assert.InRange(lines.GetPosition(wire * 5 + 4).magnitude, 0.01f, 0.8f * 2 + 0.2f);
            }

            // All four wire ends are distinct, so the wires do not overlap.
            Assert.Equal(4, Enumerable.Range(0, 4).Select(w => lines.GetPosition(w * 5 + 4)).Distinct().Count());
        }

        [Fact]
        public void LinkedStrandsFollowBothLivePoints()
        {
            var hand = new GameObject("Hand").transform;
            var orb = new GameObject("Orb").transform;
            orb.position = new Vector3(4, 0, 0);
            // Two strands of four subdivisions give eight positions. Strand s starts at index 4s,
            // and index 4s + 2 is checked against the middle of the link.
            var link = Spawn<LineLinker>("Zap", l =>
            {
                l.gameObject.AddComponent<LineRenderer>();
                Set(l, "subdivisions", 4);
                Set(l, "lineCount", 2);
                Set(l, "perlinSpeed", 1f);
                Set(l, "perlinMagnitude", 0.2f);
                Set(l, "perlinSeparation", 1f);
                Set(l, "perlinWeightOverLine", AnimationCurve.Linear(0, 0, 1, 1));
            });
            var lines = link.GetComponent<LineRenderer>();

            // Link takes position getters rather than positions, so moving the orb afterwards
            // still changes where the strands end on the next frame.
            link.Link(() => hand.position, () => orb.position);
            orb.position = new Vector3(0, 0, 8);
            EngineLoop.Step(1 / 60f);

            for (int strand = 0; strand < 2; strand++)
            {
                Assert.Equal(Vector3.zero, lines.GetPosition(strand * 4));
                // The hand is at the origin and the orb is now at (0, 0, 8). Each strand's checked
                // point must lie within 0.2 of (0, 0, 4).
                Near(new Vector3(0, 0, 4), lines.GetPosition(strand * 4 + 2), 0.2f);
            }

            // Each strand wobbles on its own, about the line.
            Assert.NotEqual(lines.GetPosition(2).y, lines.GetPosition(6).y);
            Vector3 sum = Vector3.zero;
            for (int frame = 0; frame < 600; frame++)
            {
                EngineLoop.Step(1 / 60f);
                // Points 2 and 6 should each hover around (0, 0, 4), so each frame adds their
                // combined offset from (0, 0, 8). 600 frames of two strands give 1200 samples, and
                // their mean offset must come out near zero, meaning the wobble is centred on the
                // line.
                sum += lines.GetPosition(2) + lines.GetPosition(6) - new Vector3(0, 0, 8);
            }

            Near(Vector3.zero, sum / 1200, 0.02f);
        }

        [Fact]
        public void PoisonRaisesTheCloudLightsUpAndTintsTheAmbience()
        {
            Spawn<AstarPath>("A*");
            var cloud = new GameObject("Cloud");
            // The cloud and the pathfinding blocker both start inactive, so the asserts show that
            // Poison itself switches them on.
            cloud.SetActive(false);
            var deny = new GameObject("Pathfinding Deny");
            deny.SetActive(false);
            var glow = new GameObject("Glow").AddComponent<Light>();
            glow.intensity = 0;
            Color sky = new Color(0.2f, 0.6f, 0.1f);
            var poison = Spawn<PoisonRising>("Poison", p =>
            {
                Set(p, "poisonSky", sky);
                Set(p, "poisonEquator", Color.green);
                Set(p, "poisonGround", Color.black);
                Set(p, "colourLerpSpeed", 5f);
                Set(p, "poisonCloud", cloud);
                Set(p, "poisonCloudSpeed", 0.5f);
                // The field name is spelt this way, and Set needs the exact name.
                Set(p, "posonCloudHeight", 5f);
                Set(p, "lightIntensity", 2f);
                Set(p, "lightSpeed", 1f);
                Set(p, "lights", new[] { glow });
                Set(p, "pathfindingDeny", deny);
            });

            poison.Poison();
            Assert.True(cloud.activeSelf && deny.activeSelf);
            // One second into the rise, the cloud is partway up. It must be between 1 and 4 and
            // not yet at its height of 5.
            EngineLoop.Run(1);
            Assert.InRange(cloud.transform.position.y, 1, 4);
            EngineLoop.Run(3);
            // Four seconds in, the cloud has reached exactly 5, the glow is near its target of 2,
            // and the three ambient colours match the poison colours.
            Assert.Equal(5, cloud.transform.position.y);
            Assert.InRange(glow.intensity, 1.9f, 2);
            Assert.Equal((sky, Color.green, Color.black), (RenderSettings.ambientSkyColor, RenderSettings.ambientEquatorColor, RenderSettings.ambientGroundColor));

            deny.SetActive(false);
            glow.intensity = 0;
            // The blocker and glow are reset first, so the assert shows InstantPoison sets them at
            // once, with no frames stepped.
            poison.InstantPoison();
            Assert.True(deny.activeSelf && glow.intensity == 2);
        }

        [Fact]
        public void FlashAheadRaisesExposureThenFadesBack()
        {
            PostProcessingProfile profile = PostCamera<CameraFlash>(out var flash, f => Set(f, "speed", 5f));
            Assert.True(profile.colorGrading.enabled);

            // A flash 20 units in front of the camera sets postExposure to the given 2
            // immediately, before any frame.
            flash.FlashAtPosition(new Vector3(0, 0, 20), 2);
            Assert.Equal(2, profile.colorGrading.settings.basic.postExposure);
            EngineLoop.Step(1 / 60f);
            // With speed 5, the exposure has already dropped to between 1.5 and 1.9 after one
            // frame. After two more seconds it is back to about 0.
            Assert.InRange(profile.colorGrading.settings.basic.postExposure, 1.5f, 1.9f);
            EngineLoop.Run(2);
            Assert.InRange(profile.colorGrading.settings.basic.postExposure, 0, 0.01f);
        }

        [Fact]
        public void AnimatedBloomDrivesACopyOfTheProfile()
        {
            PostProcessingProfile asset = PostCamera<PostProcessingAnimatorAdapter>(out var adapter, a => Set(a, "bloomEnabled", true));
            // In play mode the adapter replaces the camera's profile with a copy, so animating it
            // never writes to the shared asset.
            PostProcessingProfile copy = adapter.GetComponent<PostProcessingBehaviour>().profile;
            Assert.NotSame(asset, copy);

            for (int frame = 1; frame <= 10; frame++)
            {
                // What an Animator keying the intensity from 0 to 2 writes each frame.
                Set(adapter, "bloomSettings", new BloomModel.Settings { bloom = new BloomModel.BloomSettings { intensity = frame * 0.2f } });
                EngineLoop.Step(1 / 60f);
                // Each frame's bloom setting must appear unchanged in the copy on that same step.
                Assert.Equal(frame * 0.2f, copy.bloom.settings.bloom.intensity);
            }

            // Bloom is enabled only on the copy, and the asset keeps bloom off at intensity 0.
            Assert.True(copy.bloom.enabled);
            Assert.False(asset.bloom.enabled);
            Assert.Equal(0, asset.bloom.settings.bloom.intensity);

            // Outside play mode the adapter keeps the asset itself on the camera rather than
            // copying it.
            UnityEngine.Application.isPlaying = false;
            asset = PostCamera(out adapter);
            Assert.Same(asset, adapter.GetComponent<PostProcessingBehaviour>().profile);
        }

        [Fact]
        public void SlidingTextureTilesWithScaleAndStaysCentred()
        {
            var slider = Spawn<TextureSlider>("Conveyor", s =>
            {
                s.transform.localScale = new Vector3(2, 2, 2);
                s.scaleTiling = Vector2.one;
                s.offsetSpeed = new Vector2(0.5f, 0);
                s.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Conveyor"));
            });
            Material material = slider.GetComponent<Renderer>().material;

            EngineLoop.Run(1);
            // A uniform scale of 2 with unit scaleTiling gives a texture scale of (2, 2). One
            // second at an x speed of 0.5 moves the offset to 0.5.
            Assert.Equal(new Vector2(2, 2), material.mainTextureScale);
            Assert.Equal(0.5f, material.mainTextureOffset.x, 3);

            slider.transform.localScale = new Vector3(4, 4, 4);
            EngineLoop.Step(1 / 60f);
            Assert.Equal(new Vector2(4, 4), material.mainTextureScale);
            // Rescaling to 4 takes effect on the next frame. The tiling becomes (4, 4) and the y
            // offset shifts to -1, keeping the texture centred.
            Assert.Equal(-1, material.mainTextureOffset.y, 3);
            // Changing propertyName sends the tiling to that texture slot on the next frame.
            slider.propertyName = "_DetailTex";
            EngineLoop.Step(1 / 60f);
            Assert.Equal(new Vector2(4, 4), material.GetTextureScale("_DetailTex"));
        }

        [Fact]
        public void WheelSpunByTheUpArrowSetsItsMotionAmount()
        {
            var wheel = Spawn<ExampleWheelController>("Wheel", w =>
            {
                w.gameObject.AddComponent<Rigidbody>().useGravity = false;
                w.acceleration = 10;
                w.motionVectorRenderer = Child("Tyre", w.transform).gameObject.AddComponent<MeshRenderer>();
                w.motionVectorRenderer.material = new Material(Shader.Find("Tyre"));
            });
            Material tyre = wheel.motionVectorRenderer.material;

            Input.SetKey(KeyCode.UpArrow, true);
            EngineLoop.Run(1);
            float spin = wheel.GetComponent<Rigidbody>().angularVelocity.x;
            // One second of holding up at acceleration 10 gives a negative x spin of roughly 9 to
            // 13.
            Assert.InRange(spin, -13, -9);
            // The tyre's _MotionAmount is the negated spin divided by 100, so a spin of -10 gives
            // 0.1.
            Assert.Equal(-spin / 100, tyre.GetFloat("_MotionAmount"), 3);
            EngineLoop.Run(2);
            // After three seconds of input the amount is asserted to settle at 0.25.
            Assert.Equal(0.25f, tyre.GetFloat("_MotionAmount"));
        }

        [Fact]
        public void FlashesOutOfViewAreIgnored()
        {
            PostProcessingProfile profile = PostCamera<CameraFlash>(out var flash);
            // Neither flash counts as in view, so the exposure stays at its starting 0.
            flash.FlashAtPosition(new Vector3(0, 0, -20), 2);
            flash.FlashAtPosition(new Vector3(0, 0, 60), 2);
            Assert.Equal(0, profile.colorGrading.settings.basic.postExposure);
        }

        private static StrikeInfo Blow(int damage, Vector3 direction) =>
            new StrikeInfo(null, CharacterFilter.Player, damage, Vector3.zero, direction, DamageType.GetDefaultType(), 0, 0);

        [Fact]
        public void RagdollSparksFlyAlongTheKillingBlow()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
            GameObject prefab = EngineLoop.CreatePrefab("Grunt Ragdoll");
            ParticleSystem prefabSparks = Child("Sparks", prefab.transform).gameObject.AddComponent<ParticleSystem>();
            CharacterHitBox box = Fighter("Grunt", c =>
            {
                Set(c.gameObject.AddComponent<MotionAnalyzer>(), "samplePeriod", 0.1f);
                var ragdoll = c.gameObject.AddComponent<RagdollOnDeath>();
                ragdoll.ragdollPrefab = prefab;
                ragdoll.strikeDirectionEffectStat = Fixed(3);
                c.gameObject.AddComponent<RagdollStrikeParticles>();
            });
            EngineLoop.Step(1 / 60f);

            // 500 damage is enough for Strike to report a hit that leaves a ragdoll. The ragdoll's
            // sparks must then point along the blow.
            Assert.True(box.Strike(Blow(500, Vector3.right)));
            GameObject body = box.GetComponentInParent<RagdollOnDeath>().GetRagdoll();
            Near(Vector3.right, body.GetComponentInChildren<ParticleSystem>().transform.forward);
            // The prefab's own sparks still face forward, so only the spawned ragdoll was turned.
            Near(Vector3.forward, prefabSparks.transform.forward);
        }

        [Fact]
        public void HitsFromBehindAndTheLeftLightTheirIndicatorWhichFadesAway()
        {
            Spawn<EventManager>("Events");
            GameObject camera = Spawn<Camera>("Main Camera", c => c.tag = "MainCamera").gameObject;
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera;
                g.checkForErrors = false;
            });
            // The four HUD arrows are in the scene with a clear image, and hide on their first frame.
            var indicators = Spawn<ShowDamageIndicators>("Damage Indicators", s =>
            {
                FadeOut Arrow(string side)
                {
                    var arrow = Child(side, s.transform).gameObject.AddComponent<FadeOut>();
                    arrow.gameObject.AddComponent<Image>().color = new Color(1, 0, 0, 0);
                    arrow.curve = AnimationCurve.Linear(0, 1, 0.5f, 0);
                    return arrow;
                }

                (s.forward, s.back, s.left, s.right) = (Arrow("Forward"), Arrow("Back"), Arrow("Left"), Arrow("Right"));
            });
            FadeOut[] arrows = { indicators.forward, indicators.back, indicators.left, indicators.right };
            CharacterHitBox box = Fighter("Player", c => c.gameObject.AddComponent<PlayerLoadedEventCaller>());
            EngineLoop.Step(1 / 60f);
            // All four arrows hide on their first frame, before any hit.
            Assert.All(arrows, a => Assert.False(a.gameObject.activeSelf));

            // A blow travelling mostly forward comes from behind, so only the Back arrow, second
            // in the array, lights.
            Assert.True(box.Strike(Blow(10, new Vector3(0.3f, 0, 1))));
            Assert.Equal(new[] { false, true, false, false }, arrows.Select(a => a.gameObject.activeSelf));
            EngineLoop.Run(0.25f);
            // The fade curve runs from 1 down to 0 over 0.5 s, so 0.25 s later the alpha is about
            // 0.5.
            Assert.InRange(indicators.back.GetComponent<Image>().color.a, 0.4f, 0.6f);
            EngineLoop.Run(0.5f);
            // Once the curve has run out, the arrow deactivates itself.
            Assert.False(indicators.back.gameObject.activeSelf);

            // A blow travelling right comes from the left, so only the Left arrow lights.
            Assert.True(box.Strike(Blow(10, Vector3.right)));
            Assert.Equal(new[] { false, false, true, false }, arrows.Select(a => a.gameObject.activeSelf));
        }
    }
}
