/*
 * Common base for panels: a back button, the showing flag that both panel kinds check on entering
 * AnimateIn and AnimateOut, and hooks that subclasses override.
 */
using UnityEngine;

public abstract class PanelBase : SolvaraMonoBehaviour {
	[SerializeField] protected tk2dUIItem		_backBtn;

	protected bool								_isShowing;
	protected bool								_doNotDeactivateAfterAnimateOut = false;
	
	#region Properties and Associated Private Fields
	public virtual bool IsShowing {
		get {
			return _isShowing;
		}
	}

	public virtual tk2dUIItem BackBtn {
		get {
			return _backBtn;
		}
	}

	/// <summary>
	/// Subclasses return true to have the object destroyed, rather than deactivated, once the exit
	/// animation ends.
	/// </summary>
	protected virtual bool DestroyAfterAnimateOut {
		get {
			return false;
		}
	}
	#endregion
	

	#region Public Abstract Class Methods
	public abstract void AnimateIn(float offset = 0.0f);
	public abstract void AnimateOut(bool setInactive = true);
	#endregion
}
