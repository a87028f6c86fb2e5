using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine is one world per process: each test starts from a clean one.
public abstract class WorldTest
{
	/// <summary>
	/// xUnit makes a new instance per test, so each test starts after a reset; parallel runs are
	/// off because all tests share this one world.
	/// </summary>
	protected WorldTest() { Engine.Reset(); }

	// The messages logged from now on.
	protected static List<string> Log()
	{
		List<string> lines = new List<string>();
		// Only the text is kept; stack and type are dropped.
		Application.logMessageReceived += (text, stack, type) => lines.Add(text);
		return lines;
	}

	// From the start to the garage, the first car selected.
	protected static void SelectFirstCar()
	{
		Assert.True(World.ToGarage());
		World.Click("btn_selectcar");
		World.Run(60);
	}

	// From a new world to the garage, the first car selected.
	protected static void NewWorldWithFirstCar()
	{
		World.Boot();
		SelectFirstCar();
	}

	// From a new world into free play with the first car.
	protected static void NewWorldToFreePlay()
	{
		NewWorldWithFirstCar();
		World.Click("btn_play");
		World.Run(60);
	}

	// From a new world through the garage to the level grid.
	protected static void NewWorldToLevelGrid()
	{
		NewWorldWithFirstCar();
		World.Click("btn_gotoraces");
		World.Run(30);
	}

	// From a new world through the garage to the level grid's missions.
	protected static void NewWorldToMissionGrid()
	{
		NewWorldToLevelGrid();
		World.Click("btn_missions");
		World.Run(10);
	}

	// From a new world through the garage and the level grid into the first race.
	protected static void ToRace()
	{
		NewWorldToLevelGrid();
		World.Click("btn_races");
		// No run follows these clicks, so the caller must step the world before checking the race.
		World.Click("vs0");
	}
}
