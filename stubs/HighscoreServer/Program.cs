// Stand-in for the game's highscore server, not the real one: an HTTP server on 127.0.0.1 that
// keeps what is posted while it runs. update.php stores a player's result under its id;
// highscore.php answers with the best stored result, the one with the highest population; any
// GET lists what is stored.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace HighscoreServer
{
	public static class Program
	{
		private static readonly string[] UpdateFields =
		{
			"log_v", "id", "modi", "play_time", "click_counter", "ws_0_level", "ws_1_level", "ws_2_level",
			"bgs_number", "bgs_beaten", "population", "stone", "wood", "food", "coins",
		};

		private static readonly List<NameValueCollection> Results = new List<NameValueCollection>();

		/// <summary>
		/// Argument: the port to listen on.
		/// </summary>
		public static void Main(string[] args)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
			listener.Start();
			Console.WriteLine($"highscore server on http://127.0.0.1:{args[0]}/logging/kc/");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string answer;
				using (var reader = new StreamReader(context.Request.InputStream))
				{
					answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(reader.ReadToEnd()));
				}
				byte[] body = Encoding.UTF8.GetBytes(answer);
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		private static string Answer(string method, string path, NameValueCollection form)
		{
			if (method == "GET")
			{
				return string.Concat(Results.Select(r => string.Join(" ", r.AllKeys.Select(k => $"{k}={r[k]}")) + "\n"));
			}
			if (path.EndsWith("/update.php"))
			{
				string missing = UpdateFields.FirstOrDefault(f => form[f] == null);
				if (missing != null)
				{
					return $"missing field {missing}";
				}
				Results.RemoveAll(r => r["id"] == form["id"]);
				Results.Add(form);
				return "ok";
			}
			if (path.EndsWith("/highscore.php"))
			{
				NameValueCollection best = Results.OrderByDescending(r => int.Parse(r["population"])).FirstOrDefault();
				if (best == null)
				{
					return "no results yet";
				}
				string self = best["id"] == form["id"] ? "y" : "n";
				return string.Join("@@", self, best["population"], best["stone"], best["wood"], best["food"], best["coins"]);
			}
			return "unknown request";
		}
	}
}
