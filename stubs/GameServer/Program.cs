// Stand-in for the game's profile server: listens on 127.0.0.1 at the port given and keeps the profiles sent to it
// while it runs. POST {any path}/profiles/{uid} stores the body (the profile's zip) as sent, GET returns it (404 when
// none is stored); a form POST to {any path}/profiles/ with mode=CHECK_PROFILE&UID=uid answers
// "serverTime:saveTime:level" in Unix seconds, the save time being when that profile was stored and the level the
// profile's "lvl" entry (404 when none is stored).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web;

namespace GameServer
{
	static class Program
	{
		sealed class Stored
		{
			public byte[] Profile;
			public long Time;
		}

		static readonly ConcurrentDictionary<string, Stored> profiles = new ConcurrentDictionary<string, Stored>();

		static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("Usage: GameServer PORT");
				return 2;
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		static void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			int at = path.LastIndexOf("/profiles/", StringComparison.Ordinal);
			if (at < 0)
			{
				Reply(context, 404, Encoding.UTF8.GetBytes("Unknown path " + path));
				return;
			}
			string uid = Uri.UnescapeDataString(path.Substring(at + "/profiles/".Length));
			byte[] body;
			using (MemoryStream read = new MemoryStream())
			{
				request.InputStream.CopyTo(read);
				body = read.ToArray();
			}
			Stored stored;
			if (request.HttpMethod == "POST" && uid.Length == 0)
			{
				var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
				if (form["mode"] != "CHECK_PROFILE")
					Reply(context, 400, Encoding.UTF8.GetBytes("Unknown mode " + form["mode"]));
				else if (form["UID"] == null || !profiles.TryGetValue(form["UID"], out stored))
					Reply(context, 404, Encoding.UTF8.GetBytes("No profile"));
				else
					Reply(context, 200, Encoding.UTF8.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ":" + stored.Time + ":" + Level(stored.Profile)));
			}
			else if (request.HttpMethod == "POST")
			{
				profiles[uid] = new Stored { Profile = body, Time = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
				Console.WriteLine("Stored the profile of " + uid + ", " + body.Length + " bytes");
				Reply(context, 200, new byte[0]);
			}
			else if (profiles.TryGetValue(uid, out stored))
				Reply(context, 200, stored.Profile);
			else
				Reply(context, 404, Encoding.UTF8.GetBytes("No profile"));
		}

		// The profile's "lvl" entry, 1 when it has none.
		static int Level(byte[] profile)
		{
			using (ZipArchive zip = new ZipArchive(new MemoryStream(profile), ZipArchiveMode.Read))
			{
				ZipArchiveEntry entry = zip.GetEntry("lvl");
				if (entry == null)
					return 1;
				using (StreamReader reader = new StreamReader(entry.Open()))
					return int.Parse(reader.ReadToEnd());
			}
		}

		static void Reply(HttpListenerContext context, int status, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
