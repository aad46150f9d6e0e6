using UnityEngine;

/// <summary>
/// Phases the boulder goes through in a level, from waiting for the start to leaving the screen.
/// </summary>
public enum BoulderState
{
	Wait, // warten bis Spieler startet
	RollIn, // Rolle langsam rein (Circuit in die Startposition)
	Roll, // Rolle ab Nuller-Koordinate des Levels mit Spielergeschwindigkeit
	Rollout, // Rolle langsam nach rechts raus, blende GUI ein (Circuit am Ende des Levels)
	RollAway // Rolle schnell nach rechts aus dem Bild
}
