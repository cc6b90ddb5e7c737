// Stand-in for the Unity engine's WWW and WWWForm: real HTTP on the framework's client, done in the
// background; a coroutine that yields it resumes when it is done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task task;
		public string url { get; private set; }
		public string text { get; private set; } = "";
		public byte[] bytes { get; private set; } = new byte[0];
		public string error { get; private set; }

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			task = Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage r = form == null ? await client.GetAsync(url)
						: await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					bytes = await r.Content.ReadAsByteArrayAsync();
					text = System.Text.Encoding.UTF8.GetString(bytes);
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { error = e.GetBaseException().Message; }
			});
		}

		public bool isDone { get { return task.IsCompleted; } }
		/// <summary>Frames here run faster than real time: a coroutine waiting on the request lets it
		/// finish within its frame, as a local request would on a phone.</summary>
		internal void WaitDone() { task.Wait(TimeSpan.FromSeconds(15)); }
		public float progress { get { return isDone ? 1f : 0f; } }
		public Texture2D texture { get { return new Texture2D(bytes.Length > 0 ? 50 : 8, bytes.Length > 0 ? 50 : 8) { name = url }; } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }
		public void Dispose() { }
	}
}
