/*
 * Covers small helpers: CompRef field filling in Awake, inspector attributes and value types,
 * trajectory and mapping maths, per-slot material instancing, closest-collider search with
 * one-per-character culling, and copying of serialized strike events. Objects are mostly built
 * inactive, given components, then activated so Awake sees the finished setup, and results are
 * checked against hand-traced numbers.
 */
using System.Linq;
using System.Reflection;
using Assets.Scripts.Application;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class UtilityTests : EngineTest
    {
        private class Mover : HorseBehaviour
        {
            /// <summary>
            /// CompRef marks the field for automatic filling from the same GameObject.
            /// </summary>
            [CompRef]
            public Rigidbody body;
        }

        [Fact]
        public void CompRefFieldsAreFilledInAwakeOrReported()
        {
            var go = new GameObject("Crate");
            // Inactive until both components exist, so the Rigidbody is present when Awake fills
            // the field.
            go.SetActive(false);
            Rigidbody body = go.AddComponent<Rigidbody>();
            Mover mover = go.AddComponent<Mover>();
            go.SetActive(true);
            Assert.Same(body, mover.body);

            // A spawned Mover has no Rigidbody, so the field stays null and a message ending in
            // the requirement text is logged.
            Mover lonely = Spawn<Mover>("Ghost");
            Assert.Null(lonely.body);
            Assert.Contains(Log, l => l.EndsWith("Requires a Rigidbody component but this doesn't have one!"));
        }

        [Fact]
        public void InspectorAttributesAndValueTypesServeTheirReaders()
        {
            Assert.StartsWith("Allows scripts to easily parent", typeof(GlobalParent).GetCustomAttribute<MonoDocAttribute>().GetDescription());
            float value = new MinMaxSlider().Random();
            // A default-constructed slider is expected to give values between 0.4 and 0.6.
            Assert.InRange(value, 0.4f, 0.6f);
            // GetClass resolves the type from the full name held in scriptName.
            Assert.Equal(typeof(GlobalParent), new RuntimeMonoScript { scriptName = "Assets.Scripts.Application.GlobalParent" }.GetClass());
        }

        [Fact]
        public void TrajectoryVelocityLandsOnTheTarget()
        {
            Vector3 from = new Vector3(0, 1, 0);
            Vector3 to = new Vector3(10, 1, 5);
            Vector3 velocity = GameMath.CalculateTrajectoryVector(from, to, 45);
            Vector2 flat = new Vector2(velocity.x, velocity.z);
            // Flight time is horizontal distance over horizontal speed: here sqrt(10²+5²) ≈ 11.18
            // over the flat speed.
            float t = new Vector2(to.x - from.x, to.z - from.z).magnitude / flat.magnitude;
            // Standard projectile position after t seconds under Physics.gravity, which must land
            // within 0.001 of the target.
            Vector3 landing = from + velocity * t + Physics.gravity * (0.5f * t * t);
            Assert.True(Vector3.Distance(to, landing) < 1e-3f);
            Assert.Equal(0.5f, 5f.Map(0, 10, 0, 1));
            Assert.Equal(new Vector3(1, 0, 3), new Vector3(1, 2, 3).SetY(0));
            // Halfway along the shorter arc from 0° to 270° (that is, -90°) is -45°, read back as
            // 315°.
            Assert.Equal(315, GameMath.Slerp(Quaternion.identity, Quaternion.Euler(0, 270, 0), 0.5f).eulerAngles.y, 2);
        }

        [Fact]
        public void MaterialSharerHandsOutOneInstancePerSlot()
        {
            var shared = new Material(Shader.Find("Standard")) { name = "Skin" };
            var go = new GameObject("Horse");
            go.SetActive(false);
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { shared };
            var sharer = go.AddComponent<MaterialSharer>();
            go.SetActive(true);

            // The first request for slot 0 copies the shared material; later requests return that
            // same copy.
            Material first = sharer.GetMaterialInstance(0);
            Assert.Same(first, sharer.GetMaterialInstance(0));
            Assert.NotSame(shared, first);
            Assert.Equal("Skin (Shared Instance)", first.name);
            // The copy replaces the renderer's shared material in that slot.
            Assert.Same(first, go.GetComponent<Renderer>().sharedMaterials[0]);
        }

        [Fact]
        public void ClosestCollidersComeFirstAndOnePerCharacterIsKept()
        {
            var enemy = new GameObject("Enemy");
            enemy.SetActive(false);
            enemy.transform.position = new Vector3(3, 0, 0);
            enemy.AddComponent<SimpleStatelessCharacter>();
            // Two hit boxes at local x 0 and 1 put colliders at world x 3 and 4 under one
            // character.
            foreach (float x in new[] { 0f, 1f })
            {
                var part = new GameObject("Hit box");
                part.transform.SetParent(enemy.transform);
                part.transform.localPosition = new Vector3(x, 0, 0);
                part.AddComponent<SphereCollider>();
                part.AddComponent<CharacterHitBox>();
            }

            enemy.SetActive(true);
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(-2, 0, 0);
            // The marker at x=1 has its collider disabled, so it never shows up in the closest
            // search despite being nearest.
            GameObject marker = GameObjectUtilities.CreateMarker(new Vector3(1, 0, 0));

            Collider[] nearest = ExtraPhysics.FindClosest(Vector3.zero, 10, ~0).ToArray();
            // Distances from the origin order the results: the wall at -2, then the hit boxes at 3
            // and 4.
            Assert.Equal(new[] { "Wall", "Hit box", "Hit box" }, nearest.Select(c => c.name));
            Assert.Equal(4, nearest[2].transform.position.x);
            Collider[] kept = GameObjectUtilities.CullRedundantColliders(nearest);
            // Only the nearest collider per character survives; the wall counts as its own entry.
            Assert.Equal(new[] { nearest[0], nearest[1] }, kept);
            Assert.False(marker.GetComponent<Collider>().enabled);

            wall.center = new Vector3(0, 0, 1.5f);
            wall.transform.localScale = new Vector3(1, 1, 3);
            // Rotating 90° about y turns local z into world x, so the box scaled to 3 with center
            // offset 1.5 (4.5 world) spans x 1 to 4 and overlaps both hit boxes.
            wall.transform.rotation = Quaternion.Euler(0, 90, 0);
            Assert.Equal(2, wall.OverlapCollider(Vector3.zero, ~0, 1).Count(c => c.name == "Hit box"));
        }

        [Fact]
        public void SerializedStrikeEventsAreCopiedWithTheirObject()
        {
            GameObject prefab = EngineLoop.CreatePrefab("Sword");
            var weapon = prefab.AddComponent<MeleeWeapon>();
            StrikeInfo heard = null;
            // Instantiating the component copies the weapon with its own onStrike event.
            var copy = Object.Instantiate(weapon);
            copy.onStrike.AddListener(info => heard = info);
            var strike = new StrikeInfo(null, null, 3, Vector3.zero, Vector3.forward, (DamageType)null, 0, 0);
            weapon.onStrike.Invoke(strike);
            // A listener added to the copy is not reached through the original's event.
            Assert.Null(heard);
            copy.onStrike.Invoke(strike);
            Assert.Same(strike, heard);
        }
    }
}
