/*
 * Abstract base for visual effects that are switched on through Activate and off through
 * Deactivate.
 */
using UnityEngine;

public abstract class BaseAnimationEffect : SolvaraMonoBehaviour
{
	public abstract void Activate();
	public abstract void Deactivate();
}
