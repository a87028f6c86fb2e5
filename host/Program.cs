// The start: a console program that does Unity's part for the game's scripts.
using UnityEngine;

static class Program
{
	static void Main()
	{
		Engine.Frame();
	}
}
