// The start: dotnet run --project example [--mobile] [--level N] < frames.txt
using System;

public static class Program
{
	public static void Main(string[] args)
	{
		int level = 0;
		int at = Array.IndexOf(args, "--level");
		if (at >= 0 && at + 1 < args.Length)
		{
			level = int.Parse(args[at + 1]);
		}
		Scene scene = new Scene(Array.IndexOf(args, "--mobile") >= 0, level);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine(scene.Play(line));
		}
	}
}
