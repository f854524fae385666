// Stand-in for Unity's WWW and WWWForm: a real HTTP POST of the form's fields, not Unity itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => Fields.Add(new KeyValuePair<string, string>(fieldName, value));

		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Sends the request in the background; the game polls isDone.
	/// </summary>
	public class WWW
	{
		private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		private readonly Task<string> _request;

		public WWW(string url, WWWForm form)
		{
			_request = Post(url, form);
		}

		public bool isDone => _request.IsCompleted;

		public float uploadProgress => isDone ? 1f : 0f;

		public string error => _request.IsFaulted ? _request.Exception.GetBaseException().Message : _request.IsCanceled ? "timed out" : null;

		public string text => _request.IsCompletedSuccessfully ? _request.Result : string.Empty;

		private static async Task<string> Post(string url, WWWForm form)
		{
			using (HttpResponseMessage response = await Client.PostAsync(url, new FormUrlEncodedContent(form.Fields)))
			{
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync();
			}
		}
	}
}
