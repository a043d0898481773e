/*
 * Exercises character clothing, outfits and level checkpoints by building small scenes in the
 * engine harness, stepping its loop and checking the results. Clothing tests share one Knight
 * builder whose event listeners fill the added and removed lists, so assertions read worn
 * instances in the order the manager reported them. Outfit tests layer OutfitManager and
 * RandomOutfitter on that same builder. Checkpoint tests build a two-point route and move tagged
 * walkers into its triggers. They then inspect the log and the PlayerPrefs entry saved under one
 * key, including after the loop is reset and the route rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.GameCharacter.Checkpoints;
using Assets.Scripts.GameCharacter.Clothing;
using Assets.Scripts.GameCharacter.Clothing.Applicators;
using Assets.Scripts.GameCharacter.Clothing.ArticleTypes;
using Assets.Scripts.GameCharacter.Outfit;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Colors;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ClothingAndCheckpointTests : EngineTest
    {
        /// <summary>
        /// PlayerPrefs key the checkpoint tests read and probe; the assertions expect the current
        /// checkpoint to be stored there as JSON with an Index field.
        /// </summary>
        private const string Key = "current-checkpoint";
        /// <summary>
        /// Filled only by the Knight builder's listeners. xUnit creates a new test-class instance
        /// per test, so indices follow the order of wear within a single test.
        /// </summary>
        private readonly List<GameObject> added = new List<GameObject>();
        private readonly List<GameObject> removed = new List<GameObject>();
        /// <summary>
        /// Bones of the most recently built Knight; a second call overwrites them, so tests that
        /// build two characters compare against the last one built.
        /// </summary>
        private Transform hips;
        private Transform head;

        // A character with a Hips > Spine > Head skeleton, a hat mount on the head and both clothing events heard.
        private ClothingManager Knight(Action<ClothingManager> more = null)
        {
            // The character sits at x 5 so that world and local positions of mounted clothing
            // differ. The mount list maps the Hat type to the head bone. The optional callback
            // runs last, so it can add components that rely on this skeleton and these listeners.
            return Spawn<ClothingManager>("Knight", m =>
            {
                hips = Child("Hips", m.transform);
                head = Child("Head", Child("Spine", hips));
                m.transform.position = new Vector3(5, 0, 0);
                m.root = hips.gameObject;
                m.onClothingAdded = new ClothingLoadedEvent();
                m.onClothingAdded.AddListener(added.Add);
                m.onClothingRemoved = new ClothingLoadedEvent();
                m.onClothingRemoved.AddListener(removed.Add);
                m.gameObject.AddComponent<ClothingMountList>().mountPoints = new[] { new MountPoint { type = ClothingType.Hat, mount = head } };
                more?.Invoke(m);
            });
        }

        /// <summary>
        /// Builds a prefab, not a scene instance, lifted 0.25 so a mounted copy's local and world
        /// positions can both be checked. The named shared material lets tests see whether an
        /// override touched the prefab's own material.
        /// </summary>
        private static MountedClothing Hat(string name)
        {
            GameObject prefab = EngineLoop.CreatePrefab(name);
            prefab.transform.localPosition = new Vector3(0, 0.25f, 0);
            prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Straw" };
            var hat = prefab.AddComponent<MountedClothing>();
            hat.type = ClothingType.Hat;
            return hat;
        }

        // J88: DefaultClothing puts on a mounted hat and a shirt skinned onto the character's skeleton.
        [Fact]
        public void DefaultClothingMountsTheHatAndSkinsTheShirtOntoTheSkeleton()
        {
            // The shirt prefab carries its own Hips > Spine bones. The worn copy is expected to
            // point at the character's Hips and its first child instead, while the mesh asset
            // stays shared.
            GameObject shirt = EngineLoop.CreatePrefab("Tunic");
            shirt.AddComponent<SkinnedMeshClothing>().type = ClothingType.Shirt;
            Transform shirtHips = Child("Hips", shirt.transform);
            var skin = Child("Mesh", shirt.transform).gameObject.AddComponent<SkinnedMeshRenderer>();
            skin.bones = new[] { shirtHips, Child("Spine", shirtHips) };
            skin.rootBone = shirtHips;
            skin.sharedMesh = new Mesh();
            skin.sharedMaterials = new[] { new Material((Shader)null) };
            GameObject hat = Hat("Straw Hat").gameObject;
            ClothingManager doll = Knight(); // the ragdoll, inactive until death
            // Replacing the event drops the builder's listener, so the ragdoll's clothing never
            // enters the added list, and added ends up holding only the live knight's two items.
            doll.onClothingAdded = new ClothingLoadedEvent();
            doll.gameObject.SetActive(false);
            var keeper = new GameObject("Keeper");
            keeper.SetActive(false);
            // RagdollOnDeath's private fields are set by reflection so it already counts as
            // started and points at the inactive doll. The doll's clothing dictionary holding 2
            // entries then shows it received both items too.
            var ragdoll = Set(Set(keeper.AddComponent<RagdollOnDeath>(), "started", true), "ragdoll", doll.gameObject);

            Knight(m =>
            {
                m.gameObject.AddComponent<DefaultClothing>().clothing = new[] { hat, shirt };
                m.ragdollController = ragdoll;
            });
            // One step runs the new components' start-up. Afterwards FindObjectOfType finds no
            // SkinnedMeshClothing, so the worn shirt copy carries none.
            EngineLoop.Step(1 / 60f);
            Assert.Equal(2, ((IDictionary)Get(doll, "clothing")).Count);
            Assert.Null(GameObject.FindObjectOfType<SkinnedMeshClothing>());

            Assert.Equal(2, added.Count);
            Assert.Same(head, added[0].transform.parent);
            Near(new Vector3(0, 0.25f, 0), added[0].transform.localPosition);
            // World position is the knight's x 5 plus the hat's 0.25 lift, because the head bone
            // sits at the character's origin: (5, 0, 0) + (0, 0.25, 0).
            Near(new Vector3(5, 0.25f, 0), added[0].transform.position);
            Assert.Same(hips, added[1].transform.parent);
            var worn = added[1].GetComponent<SkinnedMeshRenderer>();
            Assert.Equal(new[] { hips, hips.GetChild(0) }, worn.bones);
            Assert.Same(hips, worn.rootBone);
            Assert.Same(skin.sharedMesh, worn.sharedMesh);
            Assert.NotNull(added[1].GetComponent<MaterialSharer>());
        }

        [Fact]
        public void SecondHatReplacesTheFirstAndSceneInstancesAreRefused()
        {
            ClothingManager knight = Knight();
            EngineLoop.Step(1 / 60f);

            // Two hats in a row: the second replaces the first. The first is reported through the
            // removed event and destroyed, so Unity's overloaded equality makes the stale
            // reference compare equal to null.
            knight.SetClothing(Hat("Straw Hat"));
            knight.SetClothing(Hat("Iron Helm"));
            EngineLoop.Step(1 / 60f);
            Assert.Equal(new[] { added[0] }, removed);
            Assert.True(added[0] == null);
            Assert.Equal(1, head.childCount);
            Assert.StartsWith("Iron Helm", head.GetChild(0).name);

            // A spawned scene object rather than a prefab is refused with a logged message, raises
            // no added event and stays unparented.
            var sceneHat = Spawn<MountedClothing>("Loose Hat");
            knight.SetClothing(sceneHat);
            Assert.Contains("You passed an instance to clothing manager, but it only takes prefabs!", Log);
            Assert.Equal(2, added.Count);
            Assert.Null(sceneHat.transform.parent);
        }

        // J89: an outfit puts on its hat with the texture override and colours the body's own material.
        [Fact]
        public void OutfitPutsOnTheHatWithItsTextureAndColoursTheBody()
        {
            var cloth = new Material((Shader)null) { name = "Cloth" };
            MeshRenderer body = null;
            // The body renderer has two materials and only slot 1 is coloured. Slot 0 and the
            // original cloth material keep the default white, showing the colour lands on a
            // replaced material rather than on the shared asset.
            OutfitManager outfits = Knight(m =>
            {
                body = Child("Body", m.transform).gameObject.AddComponent<MeshRenderer>();
                body.sharedMaterials = new[] { new Material((Shader)null) { name = "Skin" }, cloth };
                m.gameObject.AddComponent<OutfitManager>().characterRenderer = body;
            }).GetComponent<OutfitManager>();
            EngineLoop.Step(1 / 60f);
            MountedClothing hat = Hat("Straw Hat");
            var texture = new Texture2D(4, 4);
            var outfit = ScriptableObject.CreateInstance<CharacterOutfit>();
            outfit.clothing = new[] { new OutfitClothing { prefab = hat.gameObject, textureOverride = texture } };
            outfit.characterColours = new[] { new MaterialColorOverride { material = 1, key = "_Color", colour = Color.red } };

            // Applying the outfit wears the hat with the texture set on the worn copy only; the
            // prefab's own material stays without a texture.
            outfits.ApplyOutfit(outfit);

            Assert.Same(head, added.Single().transform.parent);
            Assert.Same(texture, added[0].GetComponent<Renderer>().sharedMaterial.mainTexture);
            Assert.Null(hat.GetComponent<Renderer>().sharedMaterial.mainTexture);
            Assert.Equal(Color.red, body.sharedMaterials[1].GetColor("_Color"));
            Assert.Equal(Color.white, body.sharedMaterials[0].GetColor("_Color"));
            Assert.Equal(Color.white, cloth.GetColor("_Color"));
        }

        [Fact]
        public void RandomOutfitterShiftsThePickedOutfitsColourWithinItsRandomness()
        {
            // A fixed seed makes the pick and the colour shifts repeatable. The test still reads
            // which hat was worn to know which base colour to compare against.
            UnityEngine.Random.InitState(11);
            var bases = new[] { new Color(0.6f, 0.3f, 0.3f), new Color(0.3f, 0.3f, 0.6f) };
            CharacterOutfit[] choices = new[] { "Straw Hat", "Iron Helm" }.Select((name, i) =>
            {
                var outfit = ScriptableObject.CreateInstance<CharacterOutfit>();
                outfit.clothing = new[] { new OutfitClothing { prefab = Hat(name).gameObject } };
                outfit.characterColours = new[] { new MaterialColorOverride { material = 0, key = "_Color", colour = bases[i] } };
                return outfit;
            }).ToArray();
            MeshRenderer body = null;
            Knight(m =>
            {
                body = Child("Body", m.transform).gameObject.AddComponent<MeshRenderer>();
                body.sharedMaterial = new Material((Shader)null);
                m.gameObject.AddComponent<OutfitManager>().characterRenderer = body;
                var outfitter = m.gameObject.AddComponent<RandomOutfitter>();
                outfitter.outfits = choices;
                outfitter.hueRandomness = 0.05f;
                outfitter.saturationRandomness = 0.1f;
            });
            EngineLoop.Step(1 / 60f);

            int picked = added.Single().name.StartsWith("Straw Hat") ? 0 : 1;
            HSLColor before = HSLColor.FromRGBA(bases[picked]);
            HSLColor after = HSLColor.FromRGBA(body.sharedMaterial.GetColor("_Color"));
            Assert.NotEqual(bases[picked], body.sharedMaterial.GetColor("_Color"));
            // Hue is compared around the circle. With h in 0..1, scaling to degrees and taking
            // DeltaAngle means hues 0.98 and 0.02 differ by 0.04, not 0.96.
            float hueShift = Mathf.Abs(Mathf.DeltaAngle(before.h * 360, after.h * 360)) / 360;
            Assert.InRange(hueShift, 0, 0.05f + 1e-4f);
            Assert.InRange(after.s - before.s, -0.1f - 1e-4f, 0.1f + 1e-4f);
            // Lightness must match to three decimals. The outfit assets' own colours must be
            // unchanged, so the shift reaches the body material without being written back into
            // the choices.
            Assert.Equal(before.l, after.l, 3);
            Assert.Equal(bases, choices.Select(o => o.characterColours[0].colour));
        }

        // The level's checkpoint route: checkpoint 1 at the origin, checkpoint 2 at x 20 turned to face +x.
        private static CheckpointSystem Route(HorseTag playerTag)
        {
            // Checkpoint i sits at x 20·(i−1), yawed 90·(i−1) degrees, with a spawn point 2 ahead
            // on local z. For checkpoint 2 that forward is +x, so its spawn pose is (22, 0, 0)
            // facing +x. Index, spawn and player tag are private, so they are set by reflection.
            CheckpointSystem system = Spawn<CheckpointSystem>("Checkpoints", s =>
            {
                s.OnCheckpointReached = new UnityEngine.Events.UnityEvent();
                for (int i = 1; i <= 2; i++)
                {
                    Transform point = Child("Checkpoint " + i, s.transform);
                    point.position = new Vector3(20 * (i - 1), 0, 0);
                    point.rotation = Quaternion.Euler(0, 90 * (i - 1), 0);
                    var box = point.gameObject.AddComponent<BoxCollider>();
                    box.size = new Vector3(5, 5, 5);
                    box.isTrigger = true;
                    var checkpoint = point.gameObject.AddComponent<Checkpoint>();
                    Transform spawn = Child("Spawn Position", point);
                    spawn.localPosition = new Vector3(0, 0, 2);
                    spawn.localRotation = Quaternion.identity;
                    Set(checkpoint, "spawn", spawn);
                    Set(checkpoint, "index", i);
                    Set(checkpoint, "playerTag", playerTag);
                }
            });
            // One step lets the system and its checkpoints start before any walker arrives.
            EngineLoop.Step(1 / 60f);
            return system;
        }

        private static Transform Walker(string name, HorseTag tag)
        {
            return Spawn<CharacterController>(name, c =>
            {
                // Walkers start at z −50, far outside both 5-unit triggers, so only WalkTo moves
                // them into one. A null tag gives an empty tag list.
                c.transform.position = new Vector3(0, 0, -50);
                c.gameObject.AddComponent<CustomTag>().tags = tag == null ? new HorseTag[0] : new[] { tag };
            }).transform;
        }

        private static void WalkTo(Transform walker, Vector3 position)
        {
            // The position is set directly, then one 0.02 s step lets the engine register the
            // trigger overlap.
            walker.position = position;
            EngineLoop.Step(0.02f);
        }

        // J90: the player reaching checkpoint 2 saves it, an older checkpoint is ignored, and the rebuilt level reads it back.
        [Fact]
        public void ReachedCheckpointIsSavedAndReadBackAfterTheLevelIsRebuilt()
        {
            var playerTag = ScriptableObject.CreateInstance<HorseTag>();
            var reachedTimes = 0;
            CheckpointSystem system = Route(playerTag);
            system.OnCheckpointReached.AddListener(() => reachedTimes++);
            Transform player = Walker("Player", playerTag);

            // Reaching checkpoint 2 first logs the message, fires the event once, stores JSON with
            // Index 2 under the key and writes that key into PlayerPrefs.json in the data folder.
            WalkTo(player, new Vector3(20, 0, 0));
            Assert.Contains("Reached checkpoint 2!", Log);
            Assert.Equal(1, reachedTimes);
            Assert.Contains("\"Index\":2", PlayerPrefs.GetString(Key));
            Assert.Contains(Key, File.ReadAllText(Path.Combine(DataFolder, "PlayerPrefs.json")));

            // Checkpoint 1 is older than the saved 2, so it is logged and ignored, and the event
            // count stays at 1.
            WalkTo(player, Vector3.zero);
            Assert.Contains("Reached old checkpoint, ignoring!", Log);
            Assert.Equal(1, reachedTimes);

            // Reset clears the scene. The persistent data path is pointed back at the same folder
            // so the rebuilt route reads the saved checkpoint from disk.
            EngineLoop.Reset();
            UnityEngine.Application.persistentDataPath = DataFolder;
            CheckpointDetails saved = Route(playerTag).CurrentCheckpoint;
            Assert.Equal(2, saved.Index);
            Near(new Vector3(22, 0, 0), saved.Position);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), saved.Rotation) < 0.01f);
        }

        [Fact]
        public void UntaggedVisitorsAreIgnoredAndAMissingPlayerTagIsReported()
        {
            var playerTag = ScriptableObject.CreateInstance<HorseTag>();
            CheckpointSystem system = Route(playerTag);
            // The first checkpoint's tag is cleared by reflection to provoke the missing-tag
            // report. The goat carries a different tag, so it is ignored at checkpoint 2 and
            // nothing is saved.
            Set(system.transform.GetChild(0).GetComponent<Checkpoint>(), "playerTag", null);

            WalkTo(Walker("Goat", ScriptableObject.CreateInstance<HorseTag>()), new Vector3(20, 0, 0));
            Assert.DoesNotContain(Log, l => l.StartsWith("Reached"));
            Assert.False(PlayerPrefs.HasKey(Key));

            WalkTo(Walker("Player", playerTag), Vector3.zero);
            Assert.Contains("Player Tag not set on Checkpoint 1!", Log);
            Assert.False(PlayerPrefs.HasKey(Key));
        }

        [Fact]
        public void SetterSavesItsPoseAndResetLetsAnEarlierCheckpointCountAgain()
        {
            CheckpointSystem system = Route(ScriptableObject.CreateInstance<HorseTag>());
            // Gates are CheckpointSetters linked to the system by reflection. Calling Set saves
            // the gate's own position without any trigger.
            CheckpointSetter Gate(int index, Vector3 at) => Spawn<CheckpointSetter>("Gate " + index, s =>
            {
                s.transform.position = at;
                Set(s, "index", index);
                Set(s, "system", system);
            });

            Gate(5, new Vector3(3, 0, 4)).Set();
            Assert.Contains("Reached checkpoint 5!", Log);
            Near(new Vector3(3, 0, 4), JsonUtility.FromJson<CheckpointDetails>(PlayerPrefs.GetString(Key)).Position);

            // Reset deletes the stored key, so a lower index such as 1 is accepted again after 5.
            system.Reset();
            Assert.False(PlayerPrefs.HasKey(Key));
            Gate(1, Vector3.zero).Set();
            Assert.Contains("Reached checkpoint 1!", Log);
            Assert.Equal(1, system.CurrentCheckpoint.Index);
        }
    }
}
