/*
 * Exercises the object pool, stat lookup and option listeners on top of the EngineTest harness.
 * Each test builds its objects through Spawn and Set, drives frames with EngineLoop, and checks
 * the resulting state. The two pool tests share OrbPool, which makes a poolable prefab and a pool
 * of a chosen size around it. The stat and option tests build their ScriptableObject assets in
 * memory instead.
 */
using System.Linq;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.Pools.Types;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;
using Xunit;
using GameOptions = Assets.Scripts.Options.Options;

namespace Tests
{
    public class PoolAndStatTests : EngineTest
    {
        /// <summary>
        /// Builds an "Orb" prefab carrying PoolableGameObject and spawns a pool object named "Pool"
        /// around it. Its poolSize is written through Set inside the Spawn setup callback.
        /// </summary>
        private static GameObjectPool OrbPool(int size)
        {
            GameObject prefab = EngineLoop.CreatePrefab("Orb");
            prefab.AddComponent<PoolableGameObject>();
            return Spawn<GameObjectPool>("Pool", p =>
            {
                p.prefab = prefab;
                Set(p, "poolSize", size);
            });
        }

        [Fact]
        public void PoolLoadsInstancesAtAPlaceAndTakesThemBack()
        {
            GameObjectPool pool = OrbPool(5);
            // The container name joins the prefab name "Orb" and the pool's object name "Pool".
            // All five instances are expected to start there as inactive children.
            Transform container = GameObject.Find("GameObject Pool - Orb - Pool").transform;
            Assert.Equal(5, container.childCount);
            Assert.All(container.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));

            GameObject orb = pool.LoadGameObject(new Vector3(1, 2, 3), true, Vector3.right);
            Assert.True(orb.activeSelf);
            Assert.Equal(new Vector3(1, 2, 3), orb.transform.position);
            // Compared by distance because forward comes back from a rotation and may differ from
            // Vector3.right by rounding.
            Assert.True(Vector3.Distance(Vector3.right, orb.transform.forward) < 1e-4f);
            Assert.Equal(1, pool.ActiveCount);

            int returned = 0;
            orb.GetComponent<PoolableGameObject>().onPoolDeactivate.AddListener(() => returned++);
            // The instance is deactivated directly, not through the pool. After 0.6 s of frames,
            // ActiveCount is still expected to drop to 0 and onPoolDeactivate to fire exactly
            // once.
            orb.SetActive(false);
            EngineLoop.Run(0.6f);
            Assert.Equal(0, pool.ActiveCount);
            Assert.Equal(1, returned);
        }

        [Fact]
        public void ExhaustedPoolReusesTheOldestActiveObject()
        {
            GameObjectPool pool = OrbPool(2);
            GameObject first = pool.LoadGameObject();
            GameObject second = pool.LoadGameObject();
            Assert.NotSame(first, second);
            // With both instances active, a third load is expected to hand back the first one
            // loaded, so ActiveCount stays at 2 instead of growing.
            Assert.Same(first, pool.LoadGameObject());
            Assert.Equal(2, pool.ActiveCount);
        }

        [Fact]
        public void StatsApplyOverridesAndDefaults()
        {
            var speed = ScriptableObject.CreateInstance<Stat>();
            speed.name = "Speed";
            var armour = ScriptableObject.CreateInstance<Stat>();
            // armour gets no assignment in either list, so its value can only come from the
            // enabled default of 3.
            armour.EnableDefaultValue = true;
            armour.DefaultValue = 3;
            var jump = ScriptableObject.CreateInstance<Stat>();
            jump.name = "Jump";
            var definition = ScriptableObject.CreateInstance<StatsDefinition>();
            Set(definition, "assignments", new[] { Set(Set(new StatAssignment(), "stat", speed), "value", 7f) });

            var stats = Spawn<Stats>("Horse", s =>
            {
                Set(s, "stats", definition);
                // The definition gives speed 7 and the per-object override gives 9; the assertion
                // expects the override to win.
                Set(s, "overrides", new[] { Set(Set(new StatAssignment(), "stat", speed), "value", 9f) });
            });

            Assert.Equal(9f, (float)stats.Get(speed));
            Assert.Equal(3f, (float)stats.Get(armour));
            // jump is in neither list and has no default, so Get is expected to return null and to
            // log a line naming the stat.
            Assert.Null(stats.Get(jump));
            Assert.Contains(Log, l => l.StartsWith("Unable to find stat for Jump"));
        }

        [Fact]
        public void OptionListenersHearTheCurrentValueThenChanges()
        {
            var fov = ScriptableObject.CreateInstance<FloatOption>();
            Set(fov, "defaultValue", 70f);
            float heard = 0;
            // AddListener is expected to call back at once with the current value of 70, before
            // any change is made.
            GameOptions.AddListener(fov, v => heard = v);
            Assert.Equal(70f, heard);
            GameOptions.GetOption(fov).Value = 90f;
            Assert.Equal(90f, heard);
            // A fresh IntOption with no default set is expected to read as 0.
            Assert.Equal(0, GameOptions.GetOption(ScriptableObject.CreateInstance<IntOption>()).Value);
        }
    }
}
