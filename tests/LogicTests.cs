/*
 * Checks the game rules on the process-wide singletons: upgrade prices and production per level,
 * the title chosen from the population, tool and town upgrades that pay every cost or none,
 * resources clamped at zero, and a web save kept in PlayerPrefs. The tests share one
 * ResourceManager, so each one sets the amounts it relies on with SetValue.
 */
using System;
using System.IO;
using NUnit.Framework;
using OneBitClicker.Scripts.Logic;
using UnityEngine;
using UnityHost;

/// <summary>
/// The game's singletons live as long as the process, so the in-process tests share one data
/// folder, made empty before the first of them.
/// </summary>
[SetUpFixture]
public class DataFolder
{
	/// <summary>
	/// Because this SetUpFixture sits outside any namespace, NUnit runs its one-time setup once
	/// before every test in the assembly, so the variable is set before any singleton reads the
	/// data path.
	/// </summary>
	[OneTimeSetUp]
	public void PointPersistentDataPathAtAnEmptyFolder()
	{
		// A new GUID gives a path no earlier run has used, so no save is found there; the folder
		// itself is not created here.
		string folder = Path.Combine(Path.GetTempPath(), "onebit-tests-" + Guid.NewGuid());
		Environment.SetEnvironmentVariable(Application.DataPathVariable, folder);
	}
}

namespace OneBitClicker.Tests
{
	public class UpgradeRulesTests
	{
		private static ResourceManager Resources => ResourceManager.Instance;

		private static float Value(ResourceTypes type) => Resources.Get(type).Value;

		/// <summary>
		/// DecreaseBy stops at zero, so draining by float.MaxValue removes the whole amount and the
		/// increase then sets the exact value. IncreaseBy ignores a negative value, which leaves 0.
		/// </summary>
		private static void SetValue(ResourceTypes type, float value)
		{
			Resources.Get(type).DecreaseBy(float.MaxValue);
			Resources.Get(type).IncreaseBy(value);
		}

		[Test]
		public void CostsOfTheNextLevelGrowFromTheBasePrice()
		{
			UpgradeManager upgrades = UpgradeManager.Instance;

			// Levels 1 and 2 both price at the base cost.
			Assert.That(upgrades.GetCosts(ResourceTypes.Food, 1)[0].Value, Is.EqualTo(10));
			Assert.That(upgrades.GetCosts(ResourceTypes.Food, 2)[0].Value, Is.EqualTo(10));
			Assert.That(upgrades.GetCosts(ResourceTypes.Food, 11)[0].Value, Is.EqualTo(12));

			Resource[] town = upgrades.GetCosts(ResourceTypes.Population, 2);
			Assert.That(town, Has.Length.EqualTo(3));
			Assert.That(new[] { town[0].ResourceType, town[1].ResourceType, town[2].ResourceType },
						Is.EqualTo(new[] { ResourceTypes.Coin, ResourceTypes.Wood, ResourceTypes.Stone }));
			Assert.That(new[] { town[0].Value, town[1].Value, town[2].Value }, Is.EqualTo(new[] { 5f, 8f, 10f }));

			Resource[] wood = upgrades.GetCosts(ResourceTypes.Wood, 2);
			Assert.That(new[] { wood[0].ResourceType, wood[1].ResourceType }, Is.EqualTo(new[] { ResourceTypes.Coin, ResourceTypes.Food }));
			Assert.That(new[] { wood[0].Value, wood[1].Value }, Is.EqualTo(new[] { 8f, 9f }));

			// Coin has no upgrade costs, and GetCosts returns null for it rather than an empty
			// array.
			Assert.That(upgrades.GetCosts(ResourceTypes.Coin, 2), Is.Null);
		}

		[Test]
		public void ProductionValuesFollowTheLevel()
		{
			UpgradeManager upgrades = UpgradeManager.Instance;

			Assert.That(upgrades.GetProductionValue(ResourceTypes.Food, 0), Is.EqualTo(1f).Within(1e-5));
			Assert.That(upgrades.GetProductionValue(ResourceTypes.Food, 5), Is.EqualTo(1.4f).Within(1e-5));
			// From about level 45 the stone factor floors to 2.
			Assert.That(upgrades.GetProductionValue(ResourceTypes.Stone, 45), Is.EqualTo(9.9f).Within(1e-4));
			Assert.That(upgrades.GetProductionValue(ResourceTypes.Population, 4), Is.EqualTo(12f));
			Assert.That(upgrades.GetProductionValue(ResourceTypes.Coin, 4), Is.EqualTo(0f));
		}

		[Test]
		public void TheTitleFollowsThePopulation()
		{
			// The current population is saved here and put back at the end, because the house test
			// expects the new game's value of 3.
			float population = Value(ResourceTypes.Population);
			SetValue(ResourceTypes.Population, 25);
			Assert.That(TitleTable.Instance.GetTitle(), Is.EqualTo("FARMER"));
			SetValue(ResourceTypes.Population, 26);
			Assert.That(TitleTable.Instance.GetTitle(), Is.EqualTo("BARON"));
			SetValue(ResourceTypes.Population, 500);
			Assert.That(TitleTable.Instance.GetTitle(), Is.EqualTo("EMPEROR"));
			SetValue(ResourceTypes.Population, population);
		}

		[Test]
		public void ToolUpgradePaysEveryCostOrNothing()
		{
			var tool = new Tool(ResourceTypes.Wood, f => f);
			// The level-2 wood costs are 8 coin and 9 food, so 8 food is one short.
			SetValue(ResourceTypes.Coin, 100);
			SetValue(ResourceTypes.Food, 8);

			// Coins suffice but food does not: nothing is paid.
			Assert.That(tool.Upgrade(), Is.False);
			Assert.That(Value(ResourceTypes.Coin), Is.EqualTo(100));
			Assert.That(tool.Level, Is.EqualTo(1));

			// With food at exactly 9 both costs are met: coin goes from 100 to 92, food from 9 to
			// 0, and the level from 1 to 2.
			SetValue(ResourceTypes.Food, 9);
			Assert.That(tool.Upgrade(), Is.True);
			Assert.That(Value(ResourceTypes.Coin), Is.EqualTo(92));
			Assert.That(Value(ResourceTypes.Food), Is.EqualTo(0));
			Assert.That(tool.Level, Is.EqualTo(2));
			Assert.That(tool.Gather(), Is.EqualTo(1.1f).Within(1e-5));

			tool.EfficiencyBonus = 0.5f;
			Assert.That(tool.Gather(), Is.EqualTo(1.1f).Within(1e-5));
		}

		[Test]
		public void BuildingAHouseTopsTheNewGamesPopulationUpToTheNextLevel()
		{
			UpgradeManager upgrades = UpgradeManager.Instance;
			Assert.That(Value(ResourceTypes.Population), Is.EqualTo(3));
			// Coin 5 and wood 8 meet their costs but stone is one below 10, so the first
			// UpgradeTown must pay nothing and leave the level at 1.
			SetValue(ResourceTypes.Coin, 5);
			SetValue(ResourceTypes.Wood, 8);
			SetValue(ResourceTypes.Stone, 9);

			upgrades.UpgradeTown();
			Assert.That(upgrades.TownLevel, Is.EqualTo(1));
			Assert.That(Value(ResourceTypes.Coin), Is.EqualTo(5));

			SetValue(ResourceTypes.Stone, 10);
			upgrades.UpgradeTown();
			Assert.That(upgrades.TownLevel, Is.EqualTo(2));
			// Paying exactly 5, 8 and 10 leaves all three at 0, and the population rises from 3 to
			// 6.
			Assert.That(Value(ResourceTypes.Population), Is.EqualTo(6));
			Assert.That(new[] { Value(ResourceTypes.Coin), Value(ResourceTypes.Wood), Value(ResourceTypes.Stone) }, Is.EqualTo(new[] { 0f, 0f, 0f }));
		}

		[Test]
		public void ResourcesNeverGoBelowZero()
		{
			Assert.That(new Resource(ResourceTypes.Food, -5).Value, Is.EqualTo(0));

			var resource = new Resource(ResourceTypes.Food, 3);
			Assert.That(resource.IncreaseBy(-2).Value, Is.EqualTo(3));
			// The returned Resource holds 3 of the 5 asked, and the resource itself ends at 0.
			Assert.That(resource.DecreaseBy(5).Value, Is.EqualTo(3), "only what was there is taken");
			Assert.That(resource.Value, Is.EqualTo(0));
		}
	}

	public class WebSaveTests
	{
		[Test]
		public void AWebBuildKeepsItsSaveInPlayerPrefsAndTheResetRemovesIt()
		{
			// The flag is reset in finally, so a failing assert cannot leave it set for later
			// tests.
			Application.isWebPlayer = true;
			try
			{
				GameProgress progress = GameProgress.Instance;
				Resource food = ResourceManager.Instance.Get(ResourceTypes.Food);
				food.IncreaseBy(7.5f);
				// The autosave runs once a second.
				for (int frame = 0; frame < 12; frame++)
				{
					// Twelve frames of 0.1 s add up to 1.2 s, which passes the one-second mark.
					Host.Frame(0.1f);
				}
				Assert.That(GameProgress.HasUserData);

				// Loaded again, as on the next start.
				UnityEngine.Object.Destroy(progress.gameObject);
				// Object.Destroy completes at the end of a frame, so a zero-length frame runs
				// before Instance is asked for again.
				Host.Frame(0f);
				GameProgress.Instance.Load(out Resource[] resources);
				Assert.That(resources[(int) ResourceTypes.Food].Value, Is.EqualTo(food.Value));

				GameProgress.ResetGameState(true);
				Assert.That(GameProgress.HasUserData, Is.False);
			}
			finally
			{
				Application.isWebPlayer = false;
			}
		}
	}
}
