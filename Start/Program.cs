using System;

// The start: the host's part of the game. Starts the game server stand-in unless SMALLTHINGS_SERVER
// names a server, registers the two scene builders with the engine stand-in and hands over to its
// frame loop and typed commands.
public static class Program {
	public static int Main(string[] args) {
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SMALLTHINGS_SERVER")))
			Environment.SetEnvironmentVariable("SMALLTHINGS_SERVER", GameServer.Server.Start());
		UnityEngine.Host.RegisterScene(0, "Init", InitScene.Build);
		UnityEngine.Host.RegisterScene(1, "smallthings_nav", GameScene.Build);
		return UnityEngine.Host.Run(args, Console.In);
	}
}
