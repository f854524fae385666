using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Puzzle.Scripts.Utility.Data;
using UnityEngine;

namespace OneBitClicker.Tests
{
	/// <summary>
	/// Starts the examples and the highscore stand-in as processes of their own, as the README
	/// does: the game's singletons live as long as the process.
	/// </summary>
	internal static class Example
	{
		/// <summary>
		/// What the program logs goes to errors, where one is given.
		/// </summary>
		internal static Process Start(string program, string data, string[] arguments, StringBuilder errors = null)
		{
			var start = new ProcessStartInfo("dotnet")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
			foreach (string argument in arguments)
			{
				start.ArgumentList.Add(argument);
			}
			if (data != null)
			{
				start.Environment[Application.DataPathVariable] = data;
			}
			Process process = Process.Start(start);
			process.ErrorDataReceived += (sender, line) =>
			{
				lock (process)
				{
					errors?.AppendLine(line.Data);
				}
			};
			process.BeginErrorReadLine();
			return process;
		}

		internal static string HighscoreUrl(int port) => $"http://127.0.0.1:{port}/logging/kc/";

		internal static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		internal static string NewDataFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "onebit-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// A saved game with population 3, town and tools at level 1, and these resources.
		/// </summary>
		internal static string SavedGame(string coins, string food = "0", string stone = "0", string wood = "0")
		{
			string folder = NewDataFolder();
			string state = "{\"PlayerState\":{\"MaxLifeTime\":0,\"LifeTime\":0,\"ClickCounter\":0},"
						   + "\"TownState\":{\"Level\":1,\"Distributions\":[0,0,0,0,0],\"WorkingPopulation\":0},"
						   + $"\"Resources\":[{coins},{food},3,{stone},{wood}],\"ToolsLevels\":[1,1,1,1,1]}}";
			File.WriteAllBytes(Path.Combine(folder, "user.data"), Cryption.Encrypt(Encoding.Default.GetBytes(state)));
			return folder;
		}

		/// <summary>
		/// Types the commands into the game, with no highscore server behind it, and gives back
		/// each screen that a show printed.
		/// </summary>
		internal static string[] Play(string data, params string[] commands)
		{
			using (Process game = Start("ExampleGame", data, new[] { "--highscores", HighscoreUrl(FreePort()) }))
			{
				game.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
				game.StandardInput.Close();
				string output = game.StandardOutput.ReadToEnd();
				game.WaitForExit();
				return Regex.Split(output, @"(?<=system cursor: \w+\n)");
			}
		}

		/// <summary>
		/// Reads one screen that a show prints.
		/// </summary>
		internal static string Show(Process game)
		{
			game.StandardInput.WriteLine("show");
			var screen = new StringBuilder();
			string line;
			do
			{
				line = game.StandardOutput.ReadLine();
				screen.AppendLine(line);
			}
			while (line != null && !line.StartsWith("system cursor"));
			return screen.ToString();
		}
	}
}
