using UnityEngine;

// a fixed grid over the world (x by z); cell = row * xGridSegs + column, row 0 at the low z edge
public static class GridCulling
{
	public static int xGridSegs = 16;
	static int zGridSegs = 16;
	static float worldLowX = -1024;
	static float worldLowZ = -1024;
	static float cellWidth = 128;
	static float cellDepth = 128;

	public static bool initialised = false;
	public static int size = 0;

	// bounds of the last cell asked for
	public static float lowBoundX = 0;
	public static float lowBoundY = 0;
	public static float highBoundX = 0;
	public static float highBoundY = 0;

	public static void initialise() {
		size = xGridSegs * zGridSegs;
		initialised = true;
	}

	public static int getGridForPosition(Vector3 inPosition) {
		return getGridForPosition(inPosition.x, inPosition.z);
	}

	public static int getGridForPosition(float x, float z) {
		if(!initialised) {initialise();}
		// outside the world counts as the edge cell, the grid lists have no room for more
		int column = Mathf.Clamp(Mathf.FloorToInt((x - worldLowX) / cellWidth), 0, xGridSegs - 1);
		int row = Mathf.Clamp(Mathf.FloorToInt((z - worldLowZ) / cellDepth), 0, zGridSegs - 1);
		lowBoundX = worldLowX + column * cellWidth;
		highBoundX = lowBoundX + cellWidth;
		lowBoundY = worldLowZ + row * cellDepth;
		highBoundY = lowBoundY + cellDepth;
		return row * xGridSegs + column;
	}
}
