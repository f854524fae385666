// A short example of the utility library's calls on the Unity stand-in: GameObjectsPool and
// PoolManager with a prefab of its own, then Cryption on a line read from standard input.
using System;
using System.Linq;
using System.Text;
using Assets.Puzzle.Scripts.Utility;
using Assets.Puzzle.Scripts.Utility.Data;
using UnityEngine;

namespace OneBitClicker.Example.Utility
{
	/// <summary>
	/// Says when the pool calls it.
	/// </summary>
	public class Announcer : MonoBehaviour, IPoolableGameObject
	{
		/// <summary>
		/// Prints the copy's name and whether it is active when the pool calls Init, so the output
		/// shows the order of activation and Init.
		/// </summary>
		public void Init(IStorable storable)
		{
			Console.WriteLine($"  Init {name}, active: {gameObject.activeSelf}");
		}

		/// <summary>
		/// Prints the same for Deinit, showing whether the copy is still active at that point.
		/// </summary>
		public void Deinit()
		{
			Console.WriteLine($"  Deinit {name}, active: {gameObject.activeSelf}");
		}
	}

	public static class Program
	{
		public static void Main()
		{
			var prefab = new GameObject("Ball");
			// The prefab is inactive and carries an Announcer, so every copy made from it carries
			// one too.
			prefab.SetActive(false);
			prefab.AddComponent<Announcer>();

			PoolManager manager = PoolManager.Instance;
			// The pool is named balls and given an initial number of 2; the three Gets that follow
			// ask for one more than that.
			GameObjectsPool balls = manager.Add(prefab, "balls", 2);
			Print("Add balls with 2", balls);
			balls.Get();
			GameObject second = balls.Get();
			balls.Get();
			Print("Get 3 times", balls);
			// The copy is stored through its own IStorable component, not through the pool.
			second.GetComponent<IStorable>().Store();
			Print($"Store {second.name}", balls);
			balls.StoreAll();
			Print("StoreAll", balls);
			Print($"Get {balls.Get().name}", balls);

			GameObjectsPool stars = manager.Add(prefab, "stars", 1);
			// Removes by pool and by name, then destroys by pool and by name. Each line prints the
			// call's result and whether the manager still finds the name.
			Console.WriteLine($"Remove(stars pool): {manager.Remove(stars)}, manager[\"stars\"] is null: {manager["stars"] == null}");
			manager.Add(prefab, "stars", 1);
			Console.WriteLine($"Remove(\"stars\") gives the pool: {manager.Remove("stars") != null}, manager[\"stars\"] is null: {manager["stars"] == null}");
			Console.WriteLine($"Destroy(balls pool): {manager.Destroy(balls)}, manager[\"balls\"] is null: {manager["balls"] == null}");
			Print("balls after Destroy", balls);
			manager.Add(prefab, "moons", 1);
			// The second Destroy asks for a name that has already been destroyed.
			Console.WriteLine($"Destroy(\"moons\"): {manager.Destroy("moons")}, Destroy(\"moons\") again: {manager.Destroy("moons")}");
			Console.WriteLine($"PoolManager.Instance is the same manager: {PoolManager.Instance == manager}");

			Console.Write("a line to encrypt: ");
			// At the end of input ReadLine gives null, and that becomes an empty line.
			string line = Console.ReadLine() ?? string.Empty;
			byte[] packed = Cryption.Encrypt(Encoding.UTF8.GetBytes(line));
			// Base64 prints the encrypted bytes as text; the decrypted bytes are read as UTF-8 and
			// printed next to it for comparison.
			Console.WriteLine($"\nencrypted: {Convert.ToBase64String(packed)}");
			Console.WriteLine($"decrypted: {Encoding.UTF8.GetString(Cryption.Decrypt(packed))}");
		}

		/// <summary>
		/// Prints the counts and the object names of the stored and in-use copies after each step.
		/// </summary>
		private static void Print(string step, GameObjectsPool pool)
		{
			Console.WriteLine($"{step}: stored {pool.StoredInstancesCount} [{string.Join(", ", pool.StoredElements.Select(o => o.name))}], "
							  + $"in use {pool.UsedInstancesCount} [{string.Join(", ", pool.InUseElements.Select(o => o.name))}]");
		}
	}
}
