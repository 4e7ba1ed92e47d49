/*
 * Start time of a timed chapter, identified by world and chapter numbers.
 */
using UnityEngine;
using System;

[Serializable]
public class UserTimedChapterRecord
{
	public int World;
	public int Chapter;
	public int StartTime;
}
