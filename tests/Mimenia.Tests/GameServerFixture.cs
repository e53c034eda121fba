// Starts the game server stand-in (stubs/GameServer, built beside the tests) on a free loopback port, points the game
// at it through MIMENIA_SERVER, and stops it at the end.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Mimenia.Tests
{
	public sealed class GameServerFixture : IDisposable
	{
		readonly Process process;

		public GameServerFixture()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + "\" " + port)
			{
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			process = Process.Start(start);
			string line = process.StandardOutput.ReadLine();
			if (line == null || !line.StartsWith("Listening"))
			{
				process.Kill();
				throw new InvalidOperationException("The game server did not start: " + line);
			}
			// What it prints after, read so that it never waits on a full pipe.
			process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
			Environment.SetEnvironmentVariable("MIMENIA_SERVER", "http://127.0.0.1:" + port + "/");
		}

		// Signs in (MIMENIA_USER) as the user with those friends (MIMENIA_FRIENDS) from the next start on.
		public static void User(string user, string friends = null)
		{
			Environment.SetEnvironmentVariable("MIMENIA_USER", user);
			Environment.SetEnvironmentVariable("MIMENIA_FRIENDS", friends);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("MIMENIA_SERVER", null);
			User(null);
			process.Kill();
			process.WaitForExit();
			process.Dispose();
		}
	}
}
