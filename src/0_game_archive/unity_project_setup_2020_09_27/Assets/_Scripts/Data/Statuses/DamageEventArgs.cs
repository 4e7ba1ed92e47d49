/*
 * Event data for a damage event: the opponent, the element and the amount.
 */
using System;
using System.Runtime.Serialization.Json;

public class DamageEventArgs : EventArgs
{
	public EntityData Opponent;
	public ElementEnum Element;
	public Int32 Damage;
}
