// The start: builds the main scene and runs typed commands from standard input, one a line, until quit or the end of input.
using System;

namespace Mimenia.Host
{
	static class Program
	{
		// An argument names a scene loaded with the main one (promo: Resources/Scenes/Promo.json).
		static int Main(string[] args)
		{
			Game game = Game.Start(Console.Out, args.Length > 0 ? args[0] : null);
			string line;
			while ((line = Console.ReadLine()) != null)
				if (!game.Execute(line))
					return 0;
			game.Execute("quit");
			return 0;
		}
	}
}
