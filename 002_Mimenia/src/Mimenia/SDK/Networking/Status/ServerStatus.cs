using System;

namespace Mimenia.SDK.Networking.Status
{
	// Whether a game server can be asked: only a local one (127.0.0.1, localhost) at
	// ServerConfig.uServer (set by MIMENIA_SERVER) is; without it every server request is
	// answered as failed at once.
	public static class ServerStatus
	{
		public static bool Available
		{
			get
			{
				var address = ServerDataTransfer.ServerAddress;
				if (string.IsNullOrEmpty(address))
					return false;

				Uri server;
				return Uri.TryCreate(address, UriKind.Absolute, out server) && server.IsLoopback
					&& (server.Scheme == Uri.UriSchemeHttp || server.Scheme == Uri.UriSchemeHttps);
			}
		}
	}
}
