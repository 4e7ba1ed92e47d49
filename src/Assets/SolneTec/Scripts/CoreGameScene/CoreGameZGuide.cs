/*
 * Fixed Z depths for each layer of game objects, from player units at 0 to ground deposits at 4.
 */
using UnityEngine;

public static class LayerGuide
{
	public static readonly float PLAYER_UNITS_Z_POS = 0.0f;
	public static readonly float DEPOSITS_Z_POS = 1.0f;
	public static readonly float BOSS_UNITS_Z_POS = 2.0f;
	public static readonly float CREEP_UNITS_Z_POS = 3.0f;
	public static readonly float GROUND_DEPOSITS_Z_POS = 4.0f;
}
