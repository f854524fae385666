using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NUnit.Framework;
using static OneBitClicker.Tests.Example;

namespace OneBitClicker.Tests
{
	public class HighscoreTests
	{
		/// <summary>
		/// Shows the screen every quarter second until it has what is expected, for at most 15 s.
		/// </summary>
		private static string ShowUntil(Process game, string expected)
		{
			string screen = string.Empty;
			// Each pass runs a show and sleeps 250 ms; after 15 s the last screen is returned, so
			// the assertion that follows reports what was seen.
			for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(15) && !Regex.IsMatch(screen, expected); Thread.Sleep(250))
			{
				screen = Show(game);
			}
			return screen;
		}

		private static string StoredUntil(HttpClient client, string url, string expected)
		{
			string stored = string.Empty;
			for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(15) && !Regex.IsMatch(stored, expected); Thread.Sleep(250))
			{
				// Polls the server's store the same way as ShowUntil polls the screen.
				stored = client.GetStringAsync(url).Result;
			}
			return stored;
		}

		[Test]
		public void ProgressIsUploadedAndTheBestPlayerDownloadedFromTheServer()
		{
			int port = FreePort();
			string url = HighscoreUrl(port);
			using (Process server = Start("HighscoreServer", null, new[] { port.ToString() }))
			using (Process game = Start("ExampleGame", NewDataFolder(), new[] { "--highscores", url }))
			using (var client = new HttpClient())
			{
				try
				{
					// Reading the server's first output line waits for the server to start before
					// the game sends anything.
					server.StandardOutput.ReadLine();
					game.StandardInput.WriteLine("click MainButton");

					string screen = ShowUntil(game, "BestHeader \"YOU ARE THE BEST!\"");
					Assert.That(screen, Does.Contain("BestHeader \"YOU ARE THE BEST!\"\n    BestPopulation \"3\""));
					// The first upload holds the new game's counts.
					Assert.That(client.GetStringAsync(url).Result, Does.Match("click_counter=0 .*population=3 stone=0 wood=0 food=0 coins=3"));

					var rival = new Dictionary<string, string>
					{
						["log_v"] = "0_0_1", ["id"] = "rival", ["modi"] = "0", ["play_time"] = "5000", ["click_counter"] = "9",
						["ws_0_level"] = "2", ["ws_1_level"] = "1", ["ws_2_level"] = "1", ["bgs_number"] = "0", ["bgs_beaten"] = "0",
						["population"] = "50", ["stone"] = "1", ["wood"] = "2", ["food"] = "3", ["coins"] = "4",
					};
					// A rival with population 50 is posted straight to the server; the game must
					// then download it as the best player.
					Assert.That(client.PostAsync(url + "update.php", new FormUrlEncodedContent(rival)).Result.Content.ReadAsStringAsync().Result, Is.EqualTo("ok"));
					screen = ShowUntil(game, "BestHeader \"BEST PLAYER\"");
					Assert.That(screen, Does.Contain("BestHeader \"BEST PLAYER\"\n    BestPopulation \"50\"\n    BestStone \"1\"\n    BestWood \"2\"\n    BestFood \"3\"\n    BestCoins \"4\""));

					// The life ends: one last upload, and the game-over screen beside the best result.
					game.StandardInput.WriteLine("wait 121");
					screen = ShowUntil(game, "GameOverHeader");
					Assert.That(screen, Does.Contain("GameOver\n    GameOverHeader \"YOUR LIFE WAS LONG AND PROSPEROUS!\"\n    BestPopulation \"50\""));
					// The final upload holds a play time whose value begins with 30 and has five
					// digits.
					Assert.That(StoredUntil(client, url, "play_time=30\\d{3}"), Does.Match("play_time=30\\d{3}"));
				}
				finally
				{
					// Both processes are killed even when an assertion fails, so none outlives the
					// test.
					game.Kill();
					server.Kill();
				}
			}
		}

		[Test]
		public void WithoutAServerTheGamePlaysOnAndLogsTheFailedRequests()
		{
			var errors = new StringBuilder();
			using (Process game = Start("ExampleGame", NewDataFolder(), new[] { "--highscores", HighscoreUrl(FreePort()) }, errors))
			{
				game.StandardInput.WriteLine("click MainButton");
				// Polls until the failed download is logged, for at most 15 s.
				for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(15) && !Logged(game, errors); Thread.Sleep(250))
				{
				}
				game.StandardInput.WriteLine("click FoodGather");
				// The game still answers clicks while its requests fail.
				Assert.That(Show(game), Does.Contain("FoodProgressText \"1/10\""));
				game.Kill();
				Assert.That(Logged(game, errors), Is.True);
			}
		}

		private static bool Logged(Process game, StringBuilder errors)
		{
			// Locks on the same process object as the error handler in Example.Start, so the
			// buffer is not read while a line is being appended.
			lock (game)
			{
				return errors.ToString().Contains("download error: Connection refused");
			}
		}
	}
}
