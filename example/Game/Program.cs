// The example plays Unity's part for the game: it builds the scene in code with the scripts' own
// components, sets their serialized fields as Unity's scene loader would, runs the frames at
// Application.targetFrameRate and takes typed input. Art is blank: sprites are names only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Assets.Puzzle.Scripts.Utility;
using OneBitClicker.Scripts.Deco;
using OneBitClicker.Scripts.Gui;
using OneBitClicker.Scripts.Logic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityHost;

namespace OneBitClicker.Example
{
	public static class Program
	{
		/// <summary>
		/// Root objects waiting to be activated at the end of BuildScene. Child adds a root here
		/// only when it should start active, so a root made with active false, such as Game, stays
		/// inactive after the scene is built.
		/// </summary>
		private static readonly List<GameObject> Roots = new List<GameObject>();

		/// <summary>
		/// Options: --highscores URL, the highscore server's base address.
		/// </summary>
		public static void Main(string[] args)
		{
			// IndexOf gives -1 when the option is absent, and then the default server is used.
			// When the option is present, its value is the next argument, so it must not be the
			// last one.
			int option = Array.IndexOf(args, "--highscores");
			BuildScene(option >= 0 ? args[option + 1] : "http://127.0.0.1:8080/logging/kc/");

			// Console.ReadLine blocks, so a background thread reads lines into this queue while
			// the main thread keeps running frames. IsBackground lets the process end when Main
			// returns.
			var commands = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					commands.Add(line);
				}
				// At the end of input the queue is marked complete. IsCompleted turns true only
				// once the queue is also empty, so every command already queued still runs before
				// Main ends.
				commands.CompleteAdding();
			}) { IsBackground = true }.Start();

			while (!commands.IsCompleted)
			{
				// The frame length is read again on each pass, so a script that changes
				// targetFrameRate affects the next frame. The default of -1, or any value of zero
				// or below, means 30 frames a second: a frame of 1/30 ≈ 0.033 seconds.
				float frame = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
				// TryTake waits up to one frame for a command. When none comes, one frame runs on
				// its own, so game time passes while the input is idle.
				if (!commands.TryTake(out string command, TimeSpan.FromSeconds(frame)))
				{
					Host.Frame(frame);
				}
				else if (!Run(command.Split(' ', StringSplitOptions.RemoveEmptyEntries), frame))
				{
					// quit ends Main at once, and any commands still queued are left unrun.
					return;
				}
			}
		}

		#region Commands

		/// <summary>
		/// Input takes effect in the frame that follows it, as in Unity.
		/// </summary>
		private static bool Run(string[] command, float frame)
		{
			// The split drops empty entries, so a blank line has no words and falls to the default
			// case, which prints the usage.
			switch (command.Length > 0 ? command[0] : string.Empty)
			{
				case "click":
					// Click runs the button's listeners immediately; scripts see the result in the
					// frame run at the end of Run.
					if (!Host.Click(command[1]))
					{
						Console.WriteLine($"no active button {command[1]}");
					}
					break;
				case "wait":
					// The invariant culture makes "0.5" parse the same in every locale. The loop
					// runs whole frames until their lengths add up to the time: wait 1 at 30
					// frames a second runs about 30 frames, and zero or less runs none. It returns
					// before the final frame of Run, because it has already run its own frames.
					float seconds = float.Parse(command[1], CultureInfo.InvariantCulture);
					for (float time = 0; time < seconds; time += frame)
					{
						Host.Frame(frame);
					}
					return true;
				case "move":
					// The pointer is given in screen pixels and stays there until the next move.
					Host.Pointer(float.Parse(command[1], CultureInfo.InvariantCulture), float.Parse(command[2], CultureInfo.InvariantCulture));
					break;
				case "press":
				case "release":
					// The left button keeps its state across frames until the other command comes,
					// so press, wait, release gives a held button.
					Host.MouseButton(0, command[0] == "press");
					break;
				case "right":
					// The right button is down for exactly one frame; the frame at the end of Run
					// then sees it up again.
					Host.MouseButton(1, true);
					Host.Frame(frame);
					Host.MouseButton(1, false);
					break;
				case "focus":
					// Only the word on gives focus; any other word takes it away.
					Host.Focus(command[1] == "on");
					break;
				case "show":
					// show runs no frame, so it can be repeated without time passing.
					Console.Write(Host.Screen());
					return true;
				case "quit":
					return false;
				default:
					Console.WriteLine("commands: click NAME, wait SECONDS, move X Y, press, release, right, focus on|off, show, quit");
					return true;
			}
			// Every command that breaks out of the switch gets one frame here, and its input takes
			// effect in that frame.
			Host.Frame(frame);
			return true;
		}

		#endregion

		#region Scene

		private static void BuildScene(string highscoreServer)
		{
			// These two sprites become the bonus buttons' enabled and active looks.
			Sprite button = Sprite("button");
			Sprite buttonActive = Sprite("button-active");

			Add<Camera>(Child(null, "Camera"));

			GameObject menu = Child(null, "Menu");
			// Game is a root made inactive, so it is not in Roots and stays off after the build;
			// the menu holds it as _game.
			GameObject game = Child(null, "Game", false);
			// The main button gets a text child with empty text, and the secondary one shows new
			// game.
			Add<MainMenue>(menu,
				"_game", game,
				"_mainButton", Button(menu, "MainButton", null, ""),
				"_secondaryButton", Button(menu, "SecondaryButton", null, "new game"));

			Town town = Add<Town>(Child(game, "Town"), "_coinGatherTime", 5f, "_foodGatherTime", 2f, "_stoneGatherTime", 4f, "_woodGatherTime", 3f);

			GameObject popupObject = Child(game, "UpgradePopup", false);
			// Three cost rows, Cost1 to Cost3, in the order of the popup's _labels. Each row has a
			// name Text and an amount Label.
			var costs = new ResourceLabel[3];
			for (int i = 0; i < costs.Length; i++)
			{
				GameObject cost = Child(popupObject, "Cost" + (i + 1));
				costs[i] = Add<ResourceLabel>(cost,
					"_label", Text(cost, cost.name + "Name"),
					"_number", Label(cost, cost.name + "Amount").GetComponentInChildren<Text>());
			}
			UpgradePopup popup = Add<UpgradePopup>(popupObject, "_progressDelta", Label(popupObject, "UpgradeProduction"), "_labels", costs);
			Button(popupObject, "HideUpgrade", popup.Hide);

			// The workplaces stand at x −100, 0 and 100, and each is wired to its own upgrade
			// popup. The array, in Food, Wood, Stone order, goes to BonusGame as _workplaces.
			var workplaces = new[]
			{
				Workplace(game, ResourceTypes.Food, -100, popup.ShowFoodUpgrade),
				Workplace(game, ResourceTypes.Wood, 0, popup.ShowWoodUpgrade),
				Workplace(game, ResourceTypes.Stone, 100, popup.ShowStoneUpgrade),
			};
			Button(game, "BuildHouse", town.BuildHouse);
			Button(game, "ShowTownUpgrade", popup.ShowTownUpgrade);

			GameObject hud = Child(game, "Hud");
			// All HUD labels blink. The particle systems are handed over in Food, Wood, Stone,
			// Population order.
			Add<UiUpdater>(hud,
				"_foodCountLabel", Label(hud, "FoodCount", true),
				"_woodCountLabel", Label(hud, "WoodCount", true),
				"_stoneCountLabel", Label(hud, "StoneCount", true),
				"_populationCountLabel", Label(hud, "Population", true),
				"_unemployedPopulationCountLabel", Label(hud, "Unemployed", true),
				"_incomeLabel", Label(hud, "Income", true),
				"_coinsText", Text(hud, "Coins"),
				"_resourceParticles", new[]
				{
					Add<ParticleSystem>(Child(hud, "FoodParticles")),
					Add<ParticleSystem>(Child(hud, "WoodParticles")),
					Add<ParticleSystem>(Child(hud, "StoneParticles")),
					Add<ParticleSystem>(Child(hud, "PopulationParticles")),
				});

			GameObject bonusObject = Child(game, "Bonus");
			// The bonus panel starts inactive under an active Bonus object, and X2 starts inactive
			// inside the panel.
			GameObject panel = Child(bonusObject, "BonusPanel", false);
			GameObject x2 = Child(panel, "X2", false);
			GameObject arrow = Child(panel, "Arrow");
			GameObject arrowSprite = Child(arrow, "ArrowSprite");
			Add<Image>(arrowSprite).sprite = Sprite("arrow");
			Add<BonusGameArrow>(arrowSprite);
			var bonusButtons = new Button[3];
			for (int i = 0; i < bonusButtons.Length; i++)
			{
				// These buttons get no listener and no text; BonusGame receives them as _buttons.
				// The position 30 * i - 30 gives x −30, 0 and 30 for i = 0, 1, 2.
				bonusButtons[i] = Button(panel, "Bonus" + (i + 1), null);
				((RectTransform) bonusButtons[i].transform).anchoredPosition = new Vector2(30 * i - 30, 0);
			}
			BonusGame bonusGame = Add<BonusGame>(bonusObject,
				"_workplaces", workplaces,
				"_panel", panel,
				"_enabledSprite", button,
				"_activeSprite", buttonActive,
				"_buttons", bonusButtons,
				"_x2Panel", x2,
				"_timeText", Text(x2, "BonusTime"),
				"_arrow", arrow,
				"_countdownText", Text(panel, "Countdown"));
			// AbortBonus sits on the panel, and Host.Click needs an object active in the
			// hierarchy, so this button can be clicked only while the panel is active.
			Button(panel, "AbortBonus", bonusGame.AbortActivation);

			GameObject playerObject = Child(game, "Player");
			GameObject highscoreObject = Child(game, "Highscores");
			GameObject gameOverObject = Child(game, "GameOver", false);
			// Player and HighscoreServiece refer to each other. Player is added first, and its
			// _highscoreServiece is set once the service exists, so both links are in place before
			// the roots are activated. The inactive GameOver object is Player's _layer, and the
			// name text starts as YOU.
			Player player = Add<Player>(playerObject,
				"_minYears", 30, "_maxYears", 60, "_minYearsInRealTime", 120, "_clicksInAYear", 10,
				"_titleText", Text(hud, "Title"), "_nameText", Text(hud, "Name", "YOU"),
				"_yearsText", Text(hud, "Years"), "_daysText", Text(hud, "Days"),
				"_layer", gameOverObject);
			// _serverUrl is the address from the command line or the default.
			HighscoreServiece highscores = Add<HighscoreServiece>(highscoreObject, "_player", player, "_bonusGame", bonusGame, "_serverUrl", highscoreServer);
			Set(player, "_highscoreServiece", highscores);

			GameObject best = Child(game, "BestPlayer");
			Add<BestPlayerOverlay>(best, "_highscoreServiece", highscores, "_bestPlayerHeader", Text(best, "BestHeader"),
				"_populationText", Text(best, "BestPopulation"), "_stoneText", Text(best, "BestStone"), "_woodText", Text(best, "BestWood"),
				"_foodText", Text(best, "BestFood"), "_coinsText", Text(best, "BestCoins"));
			Add<GameOver>(gameOverObject, "_highscoreServiece", highscores, "_headerText", Text(gameOverObject, "GameOverHeader"),
				"_bestPopulationText", Text(gameOverObject, "BestPopulation"), "_bestStoneText", Text(gameOverObject, "BestStone"),
				"_bestWoodText", Text(gameOverObject, "BestWood"), "_bestFoodText", Text(gameOverObject, "BestFood"),
				"_bestCoinsText", Text(gameOverObject, "BestCoins"),
				"_populationText", Text(gameOverObject, "Population"), "_stoneText", Text(gameOverObject, "Stone"),
				"_woodText", Text(gameOverObject, "Wood"), "_foodText", Text(gameOverObject, "Food"), "_coinsText", Text(gameOverObject, "Coins"));

			GameObject music = Child(null, "Music");
			Add<AudioSource>(music);
			Add<MusicSwitch>(music);

			GameObject cursor = Child(null, "Cursor");
			Add<Image>(cursor).sprite = Sprite("cursor");
			// The full name is needed because UnityEngine has its own Cursor class, which
			// Host.Screen reports as the system cursor.
			Add<OneBitClicker.Scripts.Gui.Cursor>(cursor, "_offset", new Vector3(0, 0, 0), "_idle", Sprite("cursor"), "_down", Sprite("cursor-down"),
				"_particles", Add<ParticleSystem>(Child(cursor, "CursorParticles")));

			// The cloud prefab is no part of the scene: it stays inactive, and the pool copies it.
			var cloud = new GameObject("Cloud");
			cloud.SetActive(false);
			Add<Image>(cloud).sprite = Sprite("cloud");
			Add<Cloud>(cloud);
			// _prfabName is the same string as the Name the pool is given on the next line.
			Add<Clouds>(Child(null, "Clouds"), "_prfabName", "Cloud", "_minDelay", 2f, "_maxDelay", 5f, "_fromX", -200f, "_toX", 200f, "_duration", 10f);
			Add<PoolManager>(Child(null, "PoolManager"), "_toInstantiate", new[] { new PoolData { Name = "Cloud", Prefab = cloud, InitialNumber = 2 } });

			// The scene is loaded: every object wakes with its fields set.
			foreach (GameObject root in Roots)
			{
				// Roots holds Camera, Menu, Music, Cursor, Clouds and PoolManager, and they are
				// activated in that order.
				root.SetActive(true);
			}
		}

		/// <summary>
		/// A root stays inactive until the whole scene is built.
		/// </summary>
		private static GameObject Child(GameObject parent, string name, bool active = true)
		{
			var gameObject = new GameObject(name);
			if (parent == null)
			{
				// A root is made inactive at once, so nothing under it starts while the scene is
				// half built. A child takes the wanted state, but it is not active in the
				// hierarchy until its root is.
				gameObject.SetActive(false);
				if (active)
				{
					Roots.Add(gameObject);
				}
			}
			else
			{
				// The parent is set before the active state.
				gameObject.transform.SetParent(parent.transform);
				gameObject.SetActive(active);
			}
			return gameObject;
		}

		private static T Add<T>(GameObject gameObject, params object[] fields) where T : Component
		{
			// Fields are set right after AddComponent, before any other code uses the new
			// component.
			T component = gameObject.AddComponent<T>();
			Set(component, fields);
			return component;
		}

		/// <summary>
		/// Sets serialized fields from name and value pairs, as the scene loader does.
		/// </summary>
		private static void Set(Component component, params object[] fields)
		{
			// The array alternates name and value, so its length must be even. GetField searches
			// only this type's instance fields, public or not; a private field declared on a base
			// class is not found, so every name must be one that lookup can reach.
			for (int i = 0; i < fields.Length; i += 2)
			{
				component.GetType()
						 .GetField((string) fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						 .SetValue(component, fields[i + 1]);
			}
		}

		private static Sprite Sprite(string name)
		{
			return new Sprite { name = name };
		}

		/// <summary>
		/// The Text lives on a new child named after the name given, and it starts with the given
		/// text, which is empty by default.
		/// </summary>
		private static Text Text(GameObject parent, string name, string text = "")
		{
			Text component = Add<Text>(Child(parent, name));
			component.text = text;
			return component;
		}

		/// <summary>
		/// A Label sizes an image to its child text; the image shows only while the label is
		/// inverted.
		/// </summary>
		private static Label Label(GameObject parent, string name, bool blink = false)
		{
			GameObject gameObject = Child(parent, name);
			// The image starts disabled, because it is shown only while the label is inverted.
			Add<Image>(gameObject).enabled = false;
			// The label's text sits on a child named name plus Text, such as FoodProgressText.
			Text(gameObject, name + "Text");
			// Every label gets a character width of 6 and an additional width of 2; blink comes
			// from the caller.
			return Add<Label>(gameObject, "_characterWidth", 6f, "_additionalWidth", 2f, "_blink", blink);
		}

		private static Button Button(GameObject parent, string name, UnityAction onClick, string text = null)
		{
			GameObject gameObject = Child(parent, name);
			Add<Image>(gameObject);
			Button button = Add<Button>(gameObject);
			// A null onClick leaves the button with no listener, as for the bonus buttons. A null
			// text adds no text child, while an empty string adds one that shows nothing.
			if (onClick != null)
			{
				button.onClick.AddListener(onClick);
			}
			if (text != null)
			{
				Text(gameObject, name + "Text", text);
			}
			return button;
		}

		private static Workplace Workplace(GameObject game, ResourceTypes resourceType, float x, UnityAction showUpgrade)
		{
			// The enum name is the prefix of every object, so Food gives FoodWorkers, FoodBar,
			// FoodGather and so on; the command click FoodGather reaches the Gather button.
			string name = resourceType.ToString();
			GameObject gameObject = Child(game, name);
			((RectTransform) gameObject.transform).anchoredPosition = new Vector2(x, 0);
			Workplace workplace = Add<Workplace>(gameObject,
				"_resourceType", resourceType,
				"_workersCount", Text(gameObject, name + "Workers"),
				"_ups", Text(gameObject, name + "Ups"),
				"_progressBar", Add<Image>(Child(gameObject, name + "Bar")),
				"_progressLabel", Label(gameObject, name + "Progress"),
				"_level", Label(gameObject, name + "Level"),
				"_gaterValue", Label(gameObject, name + "GatherValue"));
			// The buttons are made after the Workplace exists, so they call this workplace's
			// methods. ShowUpgrade calls the popup method given by the caller.
			Button(gameObject, name + "Gather", workplace.Gather);
			Button(gameObject, name + "AddWorker", workplace.AddWorker);
			Button(gameObject, name + "RemoveWorker", workplace.RemoveWorker);
			Button(gameObject, name + "Upgrade", workplace.Upgrade);
			Button(gameObject, name + "ShowUpgrade", showUpgrade);
			return workplace;
		}

		#endregion
	}
}
