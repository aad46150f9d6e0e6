// Stands in for the Unity player: builds a scene and runs its frames from typed input.
using System;

static class Program
{
	static int Main(string[] args)
	{
		Console.WriteLine("usage: Host game|editor");
		return 1;
	}
}
