/*
 * Tests Cryption's round trip and its rejection of truncated packets, GameObjectsPool's naming,
 * counts and call order, and PoolManager building pools from its serialized list when its object
 * wakes. The pool tests record Init and Deinit calls in the static Poolable.Calls list, clearing
 * it before each step they check. They compare names after sorting, so the pool's own order does
 * not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Puzzle.Scripts.Utility;
using Assets.Puzzle.Scripts.Utility.Data;
using NUnit.Framework;
using UnityEngine;
using UnityHost;

namespace OneBitClicker.Tests
{
	public class CryptionTests
	{
		[Test]
		public void DecryptGivesBackWhatEncryptPackedWithAFreshKey()
		{
			byte[] data = Encoding.UTF8.GetBytes("{\"Resources\":[3.5,0,3,0,0]}");

			byte[] packed = Cryption.Encrypt(data);

			Assert.That(Cryption.Decrypt(packed), Is.EqualTo(data));
			// A second encryption of the same bytes must differ from the first.
			Assert.That(Cryption.Encrypt(data), Is.Not.EqualTo(packed));
			// Empty input round-trips to an empty array.
			Assert.That(Cryption.Decrypt(Cryption.Encrypt(new byte[0])), Is.Empty);
		}

		[Test]
		public void APacketCutShortThrowsWhereverItIsCut()
		{
			byte[] packed = Cryption.Encrypt(Encoding.UTF8.GetBytes(new string('x', 100)));

			// Every prefix, from the empty array up to one byte short of the whole packet, must
			// throw; any exception type counts.
			for (int length = 0; length < packed.Length; length++)
			{
				byte[] cut = packed.Take(length).ToArray();
				Assert.That(() => Cryption.Decrypt(cut), Throws.InstanceOf<Exception>(), $"cut to {length} bytes");
			}
		}
	}

	public class PoolTests
	{
		/// <summary>
		/// Notes each call with the object's activity at that moment.
		/// </summary>
		private class Poolable : MonoBehaviour, IPoolableGameObject
		{
			public static readonly List<string> Calls = new List<string>();

			/// <summary>
			/// Recording activeSelf at call time shows the order of calls: False on Init means it
			/// ran before activation, and False on Deinit means it ran after deactivation.
			/// </summary>
			public void Init(IStorable storable) => Calls.Add($"Init {name} {gameObject.activeSelf}");

			public void Deinit() => Calls.Add($"Deinit {name} {gameObject.activeSelf}");
		}

		/// <summary>
		/// The prefab is inactive so its copies start inactive; the pool names them Ball(0),
		/// Ball(1) and so on.
		/// </summary>
		private static GameObject Prefab()
		{
			var prefab = new GameObject("Ball");
			prefab.SetActive(false);
			prefab.AddComponent<Poolable>();
			return prefab;
		}

		private static string[] Names(IEnumerable<GameObject> objects) => objects.Select(o => o.name).OrderBy(n => n).ToArray();

		[Test]
		public void GetInitsBeforeActivatingAndStoreDeinitsAfterDeactivating()
		{
			var parent = new GameObject("Balls");
			// An initial number of 2 makes Ball(0) and Ball(1) at once, stored inactive under the
			// parent.
			var pool = new GameObjectsPool(Prefab(), parent.transform, 2);
			Assert.That(Names(pool.StoredElements), Is.EqualTo(new[] { "Ball(0)", "Ball(1)" }));
			Assert.That(pool.StoredElements.All(o => !o.activeSelf && o.transform.parent == parent.transform));

			Poolable.Calls.Clear();
			GameObject first = pool.Get();
			GameObject second = pool.Get();
			GameObject third = pool.Get();
			Assert.That(third.name, Is.EqualTo("Ball(2)"), "an empty pool makes a new instance");
			Assert.That(Poolable.Calls, Is.EqualTo(new[] { $"Init {first.name} False", $"Init {second.name} False", "Init Ball(2) False" }));
			Assert.That(first.activeSelf && second.activeSelf && third.activeSelf);
			Assert.That((pool.StoredInstancesCount, pool.UsedInstancesCount), Is.EqualTo((0, 3)));

			// One from the middle of the in-use chain, then its head.
			Poolable.Calls.Clear();
			second.GetComponent<IStorable>().Store();
			Assert.That(Poolable.Calls, Is.EqualTo(new[] { $"Deinit {second.name} False" }));
			Assert.That(Names(pool.InUseElements), Is.EqualTo(Names(new[] { first, third })));
			third.GetComponent<IStorable>().Store();
			Assert.That(Names(pool.InUseElements), Is.EqualTo(new[] { first.name }));
			Assert.That((pool.StoredInstancesCount, pool.UsedInstancesCount), Is.EqualTo((2, 1)));
		}

		[Test]
		public void StoreAllReturnsEveryObjectAndTheChainStaysRightOnReuse()
		{
			// No initial number is given, so the pool starts empty and all three Gets make new
			// instances.
			var pool = new GameObjectsPool(Prefab(), new GameObject("Balls").transform);
			GameObject[] used = { pool.Get(), pool.Get(), pool.Get() };

			pool.StoreAll();
			Assert.That((pool.StoredInstancesCount, pool.UsedInstancesCount), Is.EqualTo((3, 0)));
			Assert.That(pool.InUseElements, Is.Empty);
			Assert.That(used.All(o => !o.activeSelf));

			// Reused objects must be relinked, so the in-use list holds exactly these two and is
			// empty again once both are stored.
			GameObject[] reused = { pool.Get(), pool.Get() };
			Assert.That(Names(pool.InUseElements), Is.EqualTo(Names(reused)));
			reused[0].GetComponent<IStorable>().Store();
			reused[1].GetComponent<IStorable>().Store();
			Assert.That(pool.InUseElements, Is.Empty);
			Assert.That(pool.StoredInstancesCount, Is.EqualTo(3));

			pool.Get();
			pool.DestroyAll();
			Assert.That((pool.StoredInstancesCount, pool.UsedInstancesCount), Is.EqualTo((0, 0)));
			Assert.That(pool.StoredElements.Concat(pool.InUseElements), Is.Empty);
		}

		[Test]
		public void PoolManagerMakesTheScenesPoolsAndAddsRemovesAndDestroysByPoolOrName()
		{
			GameObject prefab = Prefab();
			// The object stays inactive while the component is added, so the manager does not wake
			// until _toInstantiate is set by reflection; SetActive(true) then wakes it.
			PoolManager Scene()
			{
				var scene = new GameObject("PoolManager");
				scene.SetActive(false);
				var added = scene.AddComponent<PoolManager>();
				// Two entries share the name balls, with 2 and 5 instances, and one entry asks for
				// -1, which yields an empty pool.
				typeof(PoolManager).GetField("_toInstantiate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(added, new[]
				{
					new PoolData { Name = "balls", Prefab = prefab, InitialNumber = 2 },
					new PoolData { Name = "balls", Prefab = prefab, InitialNumber = 5 },
					new PoolData { Name = "none", Prefab = prefab, InitialNumber = -1 },
				});
				scene.SetActive(true);
				return added;
			}
			PoolManager manager = Scene();

			Assert.That(PoolManager.Instance, Is.SameAs(manager));
			Assert.That(manager["balls"].StoredInstancesCount, Is.EqualTo(2), "the first of two pools of one name wins");
			Assert.That(manager["none"].StoredInstancesCount, Is.EqualTo(0));
			Assert.That(manager["unknown"], Is.Null);

			GameObjectsPool added = manager.Add(prefab, "added", -3);
			Assert.That(added.StoredInstancesCount, Is.EqualTo(0));
			Assert.That(manager["added"], Is.SameAs(added));
			Assert.That(manager.Add(prefab, "added", 1), Is.Null, "a name is taken once");
			// Instances are parented under a container object named after the pool.
			Assert.That(added.Get().transform.parent.name, Is.EqualTo("added(Container)"));

			// Remove by pool reports whether the pool was held; Remove by name returns the pool it
			// dropped, or null.
			Assert.That(manager.Remove(added), Is.True);
			Assert.That(manager.Remove(added), Is.False);
			Assert.That(manager["added"], Is.Null);
			GameObjectsPool none = manager["none"];
			Assert.That(manager.Remove("none"), Is.SameAs(none));
			Assert.That(manager.Remove("none"), Is.Null);

			Assert.That(manager.Destroy(added), Is.False, "a removed pool is no longer the manager's");
			// Destroying a held pool also drops its name.
			Assert.That(manager.Destroy(manager.Add(prefab, "again", 1)), Is.True);
			Assert.That(manager["again"], Is.Null);
			GameObjectsPool balls = manager["balls"];
			balls.Get();
			// Destroy by name empties the pool, including the instance in use.
			Assert.That(manager.Destroy("balls"), Is.True);
			Assert.That((balls.StoredInstancesCount, balls.UsedInstancesCount), Is.EqualTo((0, 0)));
			Assert.That(manager["balls"], Is.Null);
			Assert.That(manager.Destroy("balls"), Is.False);

			// A manager that wakes after the first is destroyed, as in the next scene, makes its own pools.
			UnityEngine.Object.Destroy(manager.gameObject);
			// The zero-length frame lets the destruction finish, so the next manager becomes
			// Instance.
			Host.Frame(0f);
			PoolManager next = Scene();
			Assert.That(PoolManager.Instance, Is.SameAs(next));
			Assert.That(next["balls"].StoredInstancesCount, Is.EqualTo(2));
		}
	}
}
