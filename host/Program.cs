// The start: builds the main scene and runs typed commands from standard input, one a line, until quit or the end of input.
using System;

namespace Mimenia.Host
{
	static class Program
	{
		static int Main()
		{
			Game game = Game.Start(Console.Out);
			string line;
			while ((line = Console.ReadLine()) != null)
				if (!game.Execute(line))
					return 0;
			game.Execute("quit");
			return 0;
		}
	}
}
