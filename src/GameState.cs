/*
 * Enum naming the states a game can be in, such as Running or Paused.
 */
using UnityEngine;

enum GameState{
	Initializing,
	Running,
	Paused,
	Ended,
	AboutToStart,
	Tutorial,
	ExtraMoves,
	BuyExtraTime,
	CharacterSelection
}
