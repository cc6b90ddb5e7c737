/*
 * Enums for the ways an audio item picks its sub-items, and the two kinds a sub-item can be.
 */
using UnityEngine;

public enum AudioPickSubItemMode
{
	Disabled,
	Random,
	RandomNotSameTwice,
	Sequence,
	SequenceWithRandomStart,
	AllSimultaneously,
	TwoSimultaneously,
	StartLoopSequenceWithFirst
}

public enum AudioSubItemType
{
	Clip,
	Item
}
