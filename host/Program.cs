using System;
using System.Diagnostics;
using System.Text;

/// <summary>
/// The console: starts the game in StartScene, prints the screen as text after each command and
/// takes typed commands. Frames run in real time.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Console.OutputEncoding = new UTF8Encoding(false);
		Console.InputEncoding = new UTF8Encoding(false);

		Game game = new Game();
		game.realTime = true;
		try {
			game.Start();
			// StartScene が事務所へ移るまで (長くて5秒)
			for (int i = 0; i < 10 && game.SceneName() == "StartScene"; i++) {
				game.Wait(0.5f);
			}
			game.Wait(0.5f);
			Stopwatch clock = Stopwatch.StartNew();
			while (true) {
				Console.Write(game.Screen());
				Console.Write("> ");
				Console.Out.Flush();
				clock.Restart();
				string line = Console.ReadLine();
				if (line == null) break;
				line = line.Trim();
				if (line == "quit") break;
				try {
					// 入力を待つ間に過ぎた時間のフレームを流す (長くて30秒分)
					game.CatchUp((float)Math.Min(clock.Elapsed.TotalSeconds, 30));
					string message = game.Command(line);
					if (message != null) Console.WriteLine(message);
				} catch (Exception e) {
					Console.WriteLine(e);
				}
			}
			game.Quit();
		} finally {
			Game.StopNtp();
		}
		return 0;
	}
}
