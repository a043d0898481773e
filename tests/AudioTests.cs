/*
 * Exercises the game's audio components, mostly by watching Unity AudioSources and the "No mixer
 * group found for X" line that each played clip logs, which the tests count as a play marker. It
 * covers the clip manager's three ways of playing a clip (on an object, on the shared 2D player,
 * at a position), the per-clip repeat limit, and random clip choice without immediate repeats. It
 * also covers ambient sounds at random delays, intro-then-loop music, the mixer crossfade, and
 * hoof steps tied to a character's measured speed. The constructor builds a fresh global object
 * holding the manager for every test and seeds Unity's random generator, so random picks and
 * delays repeat from run to run.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using UnityEngine;
using Xunit;
using Ambience = Assets.Scripts.GameAudio.AmbientSounds.AmbientSounds;

namespace Tests
{
    public class AudioTests : EngineTest
    {
        /// <summary>
        /// The clip manager on the global object; tests change its defaultClipSettings before
        /// playing.
        /// </summary>
        private readonly AudioClipManager manager;

        // The level's global object: parent for strays, requirements and the audio manager.
        public AudioTests()
        {
            // A fixed seed makes random clip picks and ambient delays the same on every run, which
            // the count ranges below depend on.
            UnityEngine.Random.InitState(4);
            Spawn<GlobalParent>("Global Parent");
            manager = Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                // Error checking is off so the missing camera and HUD do not add lines to Log,
                // which the tests scan for play markers.
                m.gameObject.AddComponent<GlobalRequirements>().checkForErrors = false;
            });
            // One frame lets the spawned components finish their startup before any test plays a
            // clip.
            EngineLoop.Step(1 / 60f);
        }

        /// <summary>
        /// Builds a mono clip at 1000 Hz, so the length in samples is seconds × 1000; for example,
        /// a 4 s intro has 4000 samples.
        /// </summary>
        private static AudioClip Clip(string name, float seconds = 1) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

        /// <summary>
        /// Zero variance keeps volume and pitch exact, so asserts can compare them directly.
        /// PanLevel 1 means fully 3D and 0 means 2D.
        /// </summary>
        private static AProps Flat(float volume, float pan) => new AProps { Volume = volume, PanLevel = pan, VolumeVariance = 0, PitchVariance = 0 };

        /// <summary>
        /// Builds a global settings asset. MinTimeBetween is the shortest gap between repeats of
        /// the clip, and Volume scales what callers request.
        /// </summary>
        private static GlobalClipSettings Limit(AudioClip clip, float minTimeBetween, float volume)
        {
            var settings = ScriptableObject.CreateInstance<GlobalClipSettings>();
            settings.Clip = clip;
            settings.MinTimeBetween = minTimeBetween;
            settings.Volume = volume;
            return settings;
        }

        [Fact]
        public void ClipsPlayOnTheObjectOnTheSharedTwoDPlayerAndOnASurrogate()
        {
            AudioClip hit = Clip("hit");
            manager.defaultClipSettings = Limit(null, 0, 0.5f);
            var enemy = new GameObject("Enemy");

            // The clip plays on an AudioSource added to the target itself. The expected volume of
            // 0.4 matches the requested 0.8 times the 0.5 from the default settings, and pan level
            // 1 becomes spatialBlend 1.
            AudioSource onEnemy = manager.PlayClip3D(hit, enemy, Flat(0.8f, 1));
            Assert.Same(onEnemy, enemy.GetComponent<AudioSource>());
            Assert.True(onEnemy.isPlaying);
            Assert.Equal((0.4f, 1f), (onEnemy.volume, onEnemy.spatialBlend));
            Assert.Contains("No mixer group found for Enemy", Log);

            // Use2D puts the clip on the one shared object named "2D Audio Player" rather than on
            // a caller's object. The logged warning names the clip.
            AudioSource flat = new ClipTuple { clip = Clip("click"), settings = Flat(1, 0.5f) }.Use2D();
            Assert.Equal("2D Audio Player", flat.name);
            Assert.Contains("You are playing a 3D clip as 2D! click", Log);

            // Playing at a point creates a surrogate object placed exactly at that position, since
            // no caller object exists to hold the source.
            AudioSource placed = manager.PlayClipAtPosition(hit, new Vector3(3, 0, 2), Flat(1, 1));
            Assert.Equal(("Audio Surrogate", new Vector3(3, 0, 2)), (placed.name, placed.transform.position));
            Assert.True(placed.isPlaying);
        }

        [Fact]
        public void RandomPlayerNeverRepeatsTheLastClip()
        {
            AudioClip[] clips = { Clip("a"), Clip("b"), Clip("c") };
            var player = Spawn<RandomAudioClipPlayer>("Hooves", p =>
            {
                p.enable = true;
                p.is3D = false;
                // With minClipsBetweenRepeats at 1, the clip just played is left out of the next
                // pick, so two plays in a row never use the same clip.
                p.minClipsBetweenRepeats = 1;
                p.settings = Flat(1, 0);
                p.clips = clips;
            });
            EngineLoop.Step(1 / 60f);

            for (int i = 0; i < 30; i++)
            {
                player.Play();
                EngineLoop.Step(1 / 60f);
            }

            // The clips last 1 s and a play comes every frame, so no source has finished by the
            // end. Each of the 30 plays therefore has its own AudioSource on the shared 2D player.
            List<AudioClip> played = GameObject.Find("2D Audio Player").GetComponents<AudioSource>().Select(s => s.clip).ToList();
            Assert.Equal(30, played.Count);
            // Every adjacent pair differs, and the seed makes all three clips appear at least
            // once.
            Assert.All(played.Zip(played.Skip(1)), pair => Assert.NotSame(pair.First, pair.Second));
            Assert.Equal(3, played.Distinct().Count());
        }

        [Fact]
        public void AmbienceSoundsEveryThreeToSixSeconds()
        {
            Spawn<Ambience>("Birds", a =>
            {
                // Set writes the named private fields, so the delay between sounds is drawn from 3
                // to 6 s.
                Set(a, "minDelay", 3f);
                Set(a, "maxDelay", 6f);
                var player = a.gameObject.AddComponent<RandomAudioClipPlayer>();
                player.enable = true;
                player.clips = new[] { Clip("tweet") };
            });

            var times = new List<float>();
            for (int frame = 0; frame < 60 * 30; frame++)
            {
                int before = Log.Count;
                EngineLoop.Step(1 / 60f);
                // Only lines added during this frame are checked, so each marker records the
                // frame's time once.
                if (Log.Skip(before).Contains("No mixer group found for Birds"))
                {
                    times.Add(Time.time);
                }
            }

            // In 30 s, gaps of 3 to 6 s allow between 5 and 10 plays. The upper bound of 6.02
            // allows about one frame (1/60 ≈ 0.017 s) of lateness.
            Assert.InRange(times.Count, 5, 10);
            Assert.All(times.Zip(times.Skip(1)), gap => Assert.InRange(gap.Second - gap.First, 3, 6.02f));
        }

        [Fact]
        public void IntroPlaysThenTheLoopFromItsStart()
        {
            // A 4 s intro and a 10 s loop. The checks at 3.9 s and 4.1 s fall on either side of
            // the intro's end.
            AudioClip intro = Clip("intro", 4);
            AudioClip loop = Clip("loop", 10);
            var music = Spawn<LoopMusic>("Music", m =>
            {
                m.LoopStart = intro;
                m.Loop = loop;
                m.Source = m.gameObject.AddComponent<AudioSource>();
                m.Source.loop = true;
            });

            // At 3.9 s the intro is still playing. By 4.1 s the loop has replaced it and been
            // started from its beginning, so its time is under 0.2 s.
            EngineLoop.Run(3.9f);
            Assert.Same(intro, music.Source.clip);
            EngineLoop.Run(0.2f);
            Assert.Same(loop, music.Source.clip);
            Assert.True(music.Source.isPlaying);
            Assert.InRange(music.Source.time, 0, 0.2f);
        }

        [Fact]
        public void MixerCrossfadesIntoTheNextSourceAtTheSamePlace()
        {
            var mixer = Spawn<MusicMixer>("Music", m =>
            {
                // Both curves run from 0 to 1 over one time unit, which makes each fade linear and
                // one second long.
                Set(m, "fadeInCurve", AnimationCurve.Linear(0, 0, 1, 1));
                Set(m, "fadeOutCurve", AnimationCurve.Linear(0, 1, 1, 0));
                var calm = m.gameObject.AddComponent<AudioSource>();
                calm.clip = Clip("calm", 60);
                // The second, silent source is the one SwitchTo fills, while the first keeps
                // playing the calm clip.
                m.gameObject.AddComponent<AudioSource>().playOnAwake = false;
            });
            AudioSource[] sources = mixer.GetComponents<AudioSource>();
            EngineLoop.Run(2);

            // The new clip starts at the old one's position, 2 s in. Half a second later the
            // linear fade gives the old source 1 − 0.5 = 0.5 and the new one 0.5 × the 0.8 target
            // = 0.4. After 1.1 s the old source is disabled and the new one holds 0.8.
            mixer.SwitchTo(Clip("fight", 60), 0.8f);
            Assert.Equal(2, sources[1].time, 2);
            EngineLoop.Run(0.5f);
            Assert.Equal(0.5, sources[0].volume, 1);
            Assert.Equal(0.4, sources[1].volume, 1);
            EngineLoop.Run(0.6f);
            Assert.False(sources[0].enabled);
            Assert.Equal(0.8f, sources[1].volume, 4);
            Assert.True(sources[1].isPlaying);
        }

        [Fact]
        public void RepeatsWithinTheLimitAndSilencedPlayersPlayNothing()
        {
            AudioClip hit = Clip("hit");
            // The hit clip now has a 0.5 s minimum between plays.
            manager.defaultClipSettings = Limit(hit, 0.5f, 1);
            var enemy = new GameObject("Enemy");
            manager.PlayClip3D(hit, enemy, Flat(1, 1));
            // Repeats one to three frames after the first play fall inside the 0.5 s limit, so
            // each comes back not playing.
            for (int i = 0; i < 3; i++)
            {
                EngineLoop.Step(1 / 60f);
                Assert.False(manager.PlayClip3D(hit, enemy, Flat(1, 1)).isPlaying);
            }

            // The dropped repeats hand their source back: one plays, one waits.
            Assert.Equal(2, enemy.GetComponents<AudioSource>().Length);
            // Once 0.5 s have passed the limit has cleared, and the next request plays.
            EngineLoop.Run(0.5f);
            Assert.True(manager.PlayClip3D(hit, enemy, Flat(1, 1)).isPlaying);

            var player = Spawn<RandomAudioClipPlayer>("Unlucky", p =>
            {
                p.enable = true;
                // A zero play chance makes Play do nothing, so no source is added at this point.
                p.playChance = 0;
                p.playNextClip = PlayMode.WHEN_CLIP_ENDS;
                p.clips = new[] { hit };
            });
            EngineLoop.Step(1 / 60f);
            player.Play();
            // A disabled player ignores Play even with chance 1, and it still has no AudioSource.
            // Once re-enabled, WHEN_CLIP_ENDS mode starts a clip on its own within one frame.
            player.enable = false;
            player.playChance = 1;
            player.Play();
            Assert.Null(player.GetComponent<AudioSource>());
            player.enable = true;
            EngineLoop.Step(1 / 60f);
            Assert.NotNull(player.GetComponent<AudioSource>());
        }

        [Fact]
        public void HoofStepsFollowTheHorsesSpeedAndFallSilentInTheAir()
        {
            // A flat 100 × 100 ground whose top face is at y = 0, for the character controller to
            // stand on.
            Spawn<BoxCollider>("Ground", g =>
            {
                g.size = new Vector3(100, 1, 100);
                g.transform.position = new Vector3(0, -0.5f, 0);
            });
            var horse = Spawn<CharacterController>("Horse", c =>
            {
                c.transform.position = Vector3.up;
                // The horse counts as midair after 0.1 s off the ground, and the motion analyzer
                // samples speed every 0.1 s.
                c.gameObject.AddComponent<MidairTester>().timeToBeConsideredMidair = 0.1f;
                Set(c.gameObject.AddComponent<MotionAnalyzer>(), "samplePeriod", 0.1f);
            });
            var steps = Spawn<AdjustAudioToMovement>("Hooves", a =>
            {
                a.player = a.gameObject.AddComponent<RandomAudioClipPlayer>();
                a.player.playNextClip = PlayMode.AFTER_X_SECONDS;
                a.player.clips = new[] { Clip("clop", 0.05f) };
                a.volumeMultiplier = 0.8f;
                a.volumeLerp = 2;
                a.maxExpectedSpeed = 6;
                a.target = horse.gameObject;
                a.motion = horse.GetComponent<MotionAnalyzer>();
            }, horse.transform);
            RandomAudioClipPlayer player = steps.player;

            // Drives the horse for a while and counts the hoof steps heard.
            int Move(Vector3 velocity, float seconds)
            {
                int before = Log.Count;
                for (int frame = 0; frame < seconds * 60; frame++)
                {
                    horse.Move(velocity / 60);
                    EngineLoop.Step(1 / 60f);
                }

                return Log.Skip(before).Count(l => l == "No mixer group found for Hooves");
            }

            // The −1 in y keeps the horse on the ground. At 3 units/s, half of maxExpectedSpeed 6,
            // the volume settles at 0.8 × 3/6 = 0.4 and the step interval at 0.12 s, about 8 steps
            // in a second.
            int walked = Move(new Vector3(3, -1, 0), 1);
            Assert.True(player.enable);
            Assert.Equal(0.12f, player.afterSecondsInterval, 3);
            Assert.Equal(0.4f, player.settings.Volume, 2);
            Assert.InRange(walked, 5, 9);

            // At 12 units/s the interval halves to 0.06 s, the same as 0.12 × 3/6, as if speed
            // were capped at 6. That allows up to about 16 steps a second.
            int ran = Move(new Vector3(12, -1, 0), 1);
            Assert.Equal(0.06f, player.afterSecondsInterval, 3);
            Assert.InRange(ran, 12, 17);

            // Rising at 5 units/s lifts the horse off the ground. After 0.2 s, more than the 0.1 s
            // midair time, the player is disabled, and the next second brings no steps and a
            // volume of 0.
            Move(new Vector3(12, 5, 0), 0.2f);
            Assert.False(player.enable);
            Assert.Equal(0, Move(new Vector3(12, 5, 0), 1));
            Assert.Equal(0, player.settings.Volume);
        }
    }
}
