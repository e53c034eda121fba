// Stand-in for UnityEngine.WWW: an HTTP GET, or a form POST when there is data, that a coroutine waits on.
// Only this machine is reached: a request to any other host fails as a network error would, so a server
// address written in the code is never called; the host points the game at a local server through a setting.
// The requests still waiting for their replies are kept, for the engine to wait on while game time runs.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		static readonly List<Task> pending = new List<Task>();
		readonly Task<byte[]> request;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			request = Send(url, postData);
			pending.Add(request);
		}

		// The engine's side: waits until every request sent so far has its reply or its failure.
		internal static void WaitForPending()
		{
			foreach (Task task in pending)
				((IAsyncResult)task).AsyncWaitHandle.WaitOne();
			pending.Clear();
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return request.IsCompleted; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public string error
		{
			get { return request.IsFaulted ? request.Exception.GetBaseException().Message : request.IsCanceled ? "Request timeout" : null; }
		}

		public byte[] bytes
		{
			get { return request.IsCompletedSuccessfully ? request.Result : new byte[0]; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		static async Task<byte[]> Send(string url, byte[] postData)
		{
			Uri uri = new Uri(url);
			if (!uri.IsLoopback)
				throw new WebException("Cannot resolve destination host: " + uri.Host);
			HttpResponseMessage response;
			if (postData == null)
				response = await client.GetAsync(uri);
			else
			{
				ByteArrayContent content = new ByteArrayContent(postData);
				content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
				response = await client.PostAsync(uri, content);
			}
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsByteArrayAsync();
		}
	}
}
