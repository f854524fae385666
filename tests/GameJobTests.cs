using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Puzzle.Scripts.Utility.Data;
using NUnit.Framework;
using static OneBitClicker.Tests.Example;

namespace OneBitClicker.Tests
{
	/// <summary>
	/// One test a job of the game, played through the example as a player would.
	/// </summary>
	[Parallelizable(ParallelScope.Children)]
	public class GameJobTests
	{
		/// <summary>
		/// Builds one command repeated, to be concatenated into the command arrays below.
		/// </summary>
		private static string[] Repeat(string command, int times) => Enumerable.Repeat(command, times).ToArray();

		[Test]
		public void MenuOffersNewGameWithoutASaveAndContinueOrANewGameWithOne()
		{
			// One folder serves all three runs, so the second run finds the save the first one
			// wrote.
			string data = NewDataFolder();
			// The wait after the five food clicks lets the game write its save before quit.
			string[] screens = Play(data, new[] { "show", "click MainButton", "show" }.Concat(Repeat("click FoodGather", 5)).Append("wait 1.5").ToArray());
			Assert.That(screens[0], Does.Contain("MainButtonText \"NEW GAME\"").And.Not.Contain("SecondaryButton"));
			Assert.That(screens[1], Does.Contain("\n  Town").And.Not.Contain("\nMenu"));

			// With a save, the menu offers continue and a secondary new game; continuing shows the
			// five food gathered in the first run.
			screens = Play(data, "show", "click MainButton", "show");
			Assert.That(screens[0], Does.Contain("MainButtonText \"continue\"").And.Contain("SecondaryButtonText \"new game\""));
			Assert.That(screens[1], Does.Contain("FoodProgressText \"5/10\""));

			// The secondary button starts over even though a save exists, so the food progress is
			// back at 0.
			screens = Play(data, "click SecondaryButton", "show");
			Assert.That(screens[0], Does.Contain("FoodProgressText \"0/10\""));
		}

		[Test]
		public void AClickGathersToolOutputOverTheProductionCost()
		{
			// Each click adds one unit, so three food clicks give 3 of 10 and a bar fill of 3 / 10
			// = 0.3.
			string[] screens = Play(NewDataFolder(), new[] { "click MainButton", "click WoodGather", "click StoneGather" }.Concat(Repeat("click FoodGather", 3)).Append("show").ToArray());

			// Wood and stone were clicked once each, against costs of 16 and 22.
			Assert.That(screens[0], Does.Contain("FoodProgressText \"3/10\"").And.Contain("FoodBar [image fill 0.3]"));
			Assert.That(screens[0], Does.Contain("WoodProgressText \"1/16\"").And.Contain("StoneProgressText \"1/22\""));
			Assert.That(screens[0], Does.Contain("FoodLevelText \"1\"").And.Contain("FoodGatherValueText \"1\""));
		}

		[Test]
		public void WorkersGatherOnTheirOwnUpToThePopulationAndEarnCoins()
		{
			// The new game has a population of 3, so only three of the four worker clicks take
			// effect and the second StoneAddWorker is refused.
			string[] screens = Play(NewDataFolder(), "click MainButton", "click FoodAddWorker", "click WoodAddWorker", "click StoneAddWorker",
									"click StoneAddWorker", "wait 10", "show", "click StoneRemoveWorker", "show");

			// The food worker yields 0.5 per second, so 10 s give 5 of 10.
			Assert.That(screens[0], Does.Contain("StoneWorkers \"1\"").And.Contain("UnemployedText \"0\""), "a fourth worker is refused");
			Assert.That(screens[0], Does.Contain("FoodUps \"0.5\"").And.Contain("FoodProgressText \"5/10\""));
			// Three workers earn 0.6 coins per second: 3 starting coins plus 0.6 × 10 s give 9.
			// Taking one worker off leaves two, at 0.4 per second.
			Assert.That(screens[0], Does.Contain("IncomeText \"0.6\"").And.Contain("Coins \"9\""));
			Assert.That(screens[1], Does.Contain("StoneWorkers \"0\"").And.Contain("UnemployedText \"1\"").And.Contain("IncomeText \"0.4\""));
		}

		[Test]
		public void AToolUpgradePaysItsCostsOrChangesNothing()
		{
			// The save holds 12 coins; the first upgrade costs 10 and leaves 2, too few for the
			// second.
			string[] screens = Play(SavedGame(coins: "12"), "click MainButton", "click FoodUpgrade", "show", "click FoodUpgrade", "show");

			// At level 2 a click yields 1.1 instead of 1.
			Assert.That(screens[0], Does.Contain("FoodLevelText \"2\"").And.Contain("FoodGatherValueText \"1.1\"").And.Contain("Coins \"2\""));
			// The failed second upgrade leaves both the level and the coins as they were.
			Assert.That(screens[1], Does.Contain("FoodLevelText \"2\"").And.Contain("Coins \"2\""));
		}

		[Test]
		public void TheUpgradePopupShowsTheNextLevelsCostsInvertedWhereShort()
		{
			// The tool upgrade costs exactly the 10 coins held, and the town upgrade needs wood
			// and stone that the save does not have.
			string[] screens = Play(SavedGame(coins: "10"), "click MainButton", "click FoodShowUpgrade", "show", "click ShowTownUpgrade", "show", "click HideUpgrade", "show");

			// A cost that can be paid is followed by "width"; a cost that cannot is drawn with an
			// image instead.
			Assert.That(screens[0], Does.Contain("Cost1Name \"coins\"\n      Cost1Amount width").And.Contain("Cost1AmountText \"10\""));
			Assert.That(screens[0], Does.Contain("UpgradeProductionText \"1.1\"").And.Not.Contain("Cost2"));
			Assert.That(screens[1], Does.Contain("Cost1AmountText \"5\"").And.Contain("Cost1Amount width"));
			// The second cost line is absent for the tool upgrade but present for the town
			// upgrade.
			Assert.That(screens[1], Does.Contain("Cost2Name \"wood\"\n      Cost2Amount [image]").And.Contain("Cost3Name \"stone\"\n      Cost3Amount [image]"), "no wood nor stone is held");
			Assert.That(screens[1], Does.Contain("UpgradeProductionText \"6\""));
			// HideUpgrade removes the popup from the screen altogether.
			Assert.That(screens[2], Does.Not.Contain("UpgradePopup"));
		}

		[Test]
		public void BuildingAHousePaysAndTopsThePopulationUpToTheNextLevel()
		{
			// The save holds exactly the house's price: 5 coins, 8 wood and 10 stone.
			string[] screens = Play(SavedGame(coins: "5", wood: "8", stone: "10"), "click MainButton", "click BuildHouse", "click ShowTownUpgrade", "show");

			// Building lifts the population from 3 to 6, and all six are unemployed.
			Assert.That(screens[0], Does.Contain("PopulationText \"6\"").And.Contain("UnemployedText \"6\""));
			Assert.That(screens[0], Does.Contain("Coins \"0\"").And.Contain("WoodCountText \"0\"").And.Contain("StoneCountText \"0\""));
			Assert.That(screens[0], Does.Contain("UpgradeProductionText \"9\""), "the next house is the third level's");
		}

		[Test]
		public void TheHudShowsTheCountsAndPlaysParticlesWhenAWholeCountRises()
		{
			// Food starts at 0.95; one click brings it to 1.95, so the whole count rises from 0 to
			// 1 and the particles play once.
			string[] screens = Play(SavedGame(coins: "3", food: "0.95"), "click MainButton", "show", "click FoodGather", "wait 0.05", "show", "wait 1", "show");

			Assert.That(screens[0], Does.Contain("FoodCount width 10").And.Contain("FoodParticles particles played 0"));
			// Right after the click the count is drawn with an image and a width of 9; one second
			// later the image is gone again.
			Assert.That(screens[1], Does.Contain("FoodCount [image] width 9\n      FoodCountText \"1\"").And.Contain("FoodParticles particles played 1"));
			Assert.That(screens[1], Does.Contain("PopulationText \"3\"").And.Contain("UnemployedText \"3\"").And.Contain("Coins \"3\"").And.Contain("IncomeText \"0\""));
			Assert.That(screens[2], Does.Contain("FoodCount width 9"), "the blink is over");
		}

		[Test]
		public void LifeCountsUpAndEndsOnTheGameOverScreenWhichResetsTheSave()
		{
			// The folder is kept to check that the game-over screen deletes the save.
			string data = NewDataFolder();
			// After 60 s the player shows 15 years; another 61 s ends the life.
			string[] screens = Play(data, "click MainButton", "wait 60", "show", "wait 61", "show");

			Assert.That(screens[0], Does.Contain("Years \"15 YEARS\"").And.Contain("Title \"FARMER\""));
			Assert.That(screens[1], Does.Contain("GameOverHeader \"YOUR LIFE WAS LONG AND PROSPEROUS!\"").And.Not.Contain("\n  Player"));
			// Nothing was gathered, so the final counts are the new game's: population 3, coins 3.
			Assert.That(screens[1], Does.Contain("    Population \"3\"\n    Stone \"0\"\n    Wood \"0\"\n    Food \"0\"\n    Coins \"3\""));
			Assert.That(File.Exists(Path.Combine(data, "user.data")), Is.False);

			// 150 food clicks before the wait keep the life going past 125 s.
			screens = Play(NewDataFolder(), Repeat("click FoodGather", 150).Prepend("click MainButton").Append("wait 125").Append("show").ToArray());
			Assert.That(screens[0], Does.Not.Contain("GameOverHeader"), "clicking lengthens life");
		}

		[Test]
		public void TheBonusGameDoublesAWorkplacesOutputWhenItsButtonsAreClickedInOrder()
		{
			// After 90.1 s the bonus countdown runs, and nine clicks go to Bonus1, Bonus2, Bonus3
			// three times in a row.
			string[] screens = Play(NewDataFolder(), new[] { "click MainButton", "wait 90.1", "show" }
								   .Concat(Enumerable.Range(0, 9).Select(i => "click Bonus" + (i % 3 + 1))).Append("show").Append("wait 21").Append("show").ToArray());

			Assert.That(screens[0], Does.Match("Countdown \"0:0[45]\""));
			// Group 2 holds the x coordinate, or is empty when the line prints no position, so the
			// arrow and the active button compare the same way in both cases.
			string arrow = Regex.Match(screens[0], "\n      Arrow( at \\((.*),0\\))?").Groups[2].Value;
			string active = Regex.Match(screens[0], "Bonus\\d \\[image button-active\\] \\[button\\]( at \\((.*),0\\))?").Groups[2].Value;
			Assert.That(arrow, Is.EqualTo(active), "the arrow is over the button to click");
			// Of the three bonus buttons, the two that are not next are disabled.
			Assert.That(Regex.Matches(screens[0], "\\[button disabled\\]"), Has.Count.EqualTo(2));

			Assert.That(screens[1], Does.Contain("BonusTime \"0:20\""));
			// The bonus's x picks the doubled workplace: -100 is food, 100 is stone, any other
			// value is wood.
			string x = Regex.Match(screens[1], "\n  Bonus( at \\((.*),0\\))?").Groups[2].Value;
			string workplace = x == "-100" ? "Food" : x == "100" ? "Stone" : "Wood";
			Assert.That(screens[1], Does.Contain(workplace + "GatherValueText \"2\""));
			// After 21 s the 20 s bonus is over: the output is back to 1 and the panel is gone.
			Assert.That(screens[2], Does.Contain(workplace + "GatherValueText \"1\"").And.Not.Contain("BonusPanel"));
		}

		[Test]
		public void TheBonusPanelClosesOnTimeoutOrAbortAndTheNextCountdownStarts()
		{
			// The panel opens after 90.1 s and is gone 6 s later, opens again 60 s after the
			// timeout, is aborted, and opens 90 s after the abort.
			string[] screens = Play(NewDataFolder(), "click MainButton", "wait 90.1", "wait 6", "show", "wait 60", "show", "click AbortBonus", "show", "wait 91", "show");

			Assert.That(screens[0], Does.Not.Contain("BonusPanel"));
			Assert.That(screens[1], Does.Contain("BonusPanel"), "60 s after the timeout");
			Assert.That(screens[2], Does.Not.Contain("BonusPanel"));
			Assert.That(screens[3], Does.Contain("BonusPanel"), "90 s after the abort");
		}

		[Test]
		public void ProgressIsSavedEncryptedAndRestoredAndABrokenSaveStartsANewGame()
		{
			string data = NewDataFolder();
			// Three food clicks and one food worker are made; the wait gives the game time to save
			// before quit.
			Play(data, "click MainButton", "click FoodGather", "click FoodGather", "click FoodGather", "click FoodAddWorker", "wait 1.5");
			byte[] saved = File.ReadAllBytes(Path.Combine(data, "user.data"));
			// The file on disk must not contain the plain JSON key; its decrypted form holds the
			// worker in the second distribution slot.
			Assert.That(Encoding.Default.GetString(saved), Does.Not.Contain("Resources"));
			Assert.That(Encoding.Default.GetString(Cryption.Decrypt(saved)), Does.Contain("\"Distributions\":[0,1,0,0,0]"));

			string[] screens = Play(data, "click MainButton", "show");
			Assert.That(screens[0], Does.Contain("FoodWorkers \"1\"").And.Contain("FoodProgressText \"3/10\""));

			// Dropping the last 16 bytes breaks the save, so the next run starts a new game with 3
			// coins and no workers.
			File.WriteAllBytes(Path.Combine(data, "user.data"), saved.Take(saved.Length - 16).ToArray());
			screens = Play(data, "click MainButton", "show");
			Assert.That(screens[0], Does.Contain("FoodWorkers \"0\"").And.Contain("FoodProgressText \"0/10\"").And.Contain("Coins \"3\""));
		}

		[Test]
		public void TheRightButtonSwitchesTheMusicAndTheChoiceIsKept()
		{
			// The second run uses the same folder and must start with the music off, as the first
			// run left it.
			string data = NewDataFolder();
			string[] screens = Play(data, "show", "right", "show");
			Assert.That(screens[0], Does.Contain("Music music on"));
			Assert.That(screens[1], Does.Contain("Music music off"));

			screens = Play(data, "show", "right", "show");
			Assert.That(screens[0], Does.Contain("Music music off"));
			Assert.That(screens[1], Does.Contain("Music music on"));
		}

		[Test]
		public void TheCursorFollowsThePointerAndTheSystemCursorShowsWithoutFocus()
		{
			// The pointer moves to (40,50) and is pressed; then focus is lost and regained.
			string[] screens = Play(NewDataFolder(), "show", "move 40 50", "press", "show", "release", "focus off", "show", "focus on", "show");

			Assert.That(screens[0], Does.Contain("system cursor: hidden"));
			// While pressed, the cursor image is drawn 2 units below the pointer, and the
			// particles play at the pointer itself.
			Assert.That(screens[1], Does.Contain("Cursor [image cursor-down] position (40,48)\n  CursorParticles particles played 1 position (40,50)"));
			Assert.That(screens[2], Does.Contain("Cursor [image cursor] position (40,50)").And.Contain("system cursor: shown"));
			Assert.That(screens[3], Does.Contain("system cursor: hidden"));
		}

		[Test]
		public void CloudsDriftAcrossAndGoBackToThePool()
		{
			// Clouds appear within 6 s, move right over 0.5 s, and after 106 s still use the first
			// eight pooled objects.
			string[] screens = Play(NewDataFolder(), "wait 6", "show", "wait 0.5", "show", "wait 100", "show");

			Match cloud = Regex.Match(screens[0], "(Cloud\\(\\d+\\)) \\[image cloud\\] at \\((.*),0\\)");
			Assert.That(cloud.Success);
			string later = Regex.Match(screens[1], Regex.Escape(cloud.Groups[1].Value) + " \\[image cloud\\] at \\((.*),0\\)").Groups[1].Value;
			// Coordinates are parsed with the invariant culture, to match the dot that the screen
			// prints.
			Assert.That(float.Parse(later, CultureInfo.InvariantCulture), Is.GreaterThan(float.Parse(cloud.Groups[2].Value, CultureInfo.InvariantCulture)));
			Assert.That(Regex.Matches(screens[2], "Cloud\\((\\d+)\\)").Select(m => int.Parse(m.Groups[1].Value)), Is.Not.Empty.And.All.LessThan(8),
						"a cloud a few seconds over 106 s, each 10 s long, reuses the pool's objects");
		}
	}
}
