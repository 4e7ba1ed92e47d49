/*
 * Turns a press-drag-release on the play field into a shot for the active player unit, and draws
 * the aim arrow, particles, sound and unit shake while the pull lasts. Init hooks the field's down
 * and release events. A press starts a per-frame coroutine that measures the pull from the press
 * point, and the release hands that vector to AttackMovePlayerUnit, which normalises it and fires.
 * AI drags reuse the same coroutine with a fixed vector, and a separate coroutine eases the arrow
 * toward angles received from the network. All of these share _isDragging and _dragMagnitudeBuf,
 * and clearing the flag ends every running loop on its next frame.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class CoreGameInputController : SolvaraMonoSingleton<CoreGameInputController>
{
	public ReleaseShotEffect ReleaseShotEffect;
	public ParticleSystem DragPS; 
	public tk2dSprite DragArrow;
	public AudioSource DragAudioSrc;
	/// <summary>
	/// Pull lengths are in world units from the press point. Below MIN the arrow stays hidden and a
	/// player release is ignored, and the arrow scale, pitch and volume stop growing at MAX.
	/// </summary>
	public static readonly float MIN_LENGTH_OF_PULL = 100.0f;
	public static readonly float MAX_LENGTH_OF_PULL = 350.0f;

	private Transform _dragArrowTransform;
	private GameObject _dragArrowGO;
	private Transform _dragPSTransform;
	/// <summary>
	/// World height of the arrow sprite at scale 1, read in Init; the drag coroutines divide by it
	/// to turn a pull length into a Y scale.
	/// </summary>
	private float _arrowHeight;	
	private bool _isDragging;
	public bool EnableUserInput {
		set {
			_enableUserInput = value;
		}
		get {
			return _enableUserInput;
		}
	}
	private bool _enableUserInput = true;
	private float _dragMagnitudeBuf;
	
	/// <summary>
	/// Sprite ids are cached statically on the first Init, with -1 meaning not looked up yet, so
	/// later instances skip the name lookup.
	/// </summary>
	private static int _dragArrowNormalSpriteId = -1;
	private static int _dragArrowPierceSpriteId = -1;
	
	/// <summary>
	/// For a player drag this is the world point where the press began; for an AI drag it holds the
	/// pull vector itself.
	/// </summary>
	private Vector2 _downPosition;
	
	private Job _handleDraggingArrowJob;
	
	/// <summary>
	/// Angle in degrees last received from the network; the network coroutine eases the arrow
	/// toward it.
	/// </summary>
	private float _networkTargetRotation;
	private Job _handleNetworkDragginArrowJob;
	
	private Job _handleActiveUnitVibrationJob;
		
	protected override void Awake()
	{
		base.Awake();
		// The arrow starts hidden; the drag coroutines show it only once the pull passes
		// MIN_LENGTH_OF_PULL.
		DragArrow.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Must run before any drag: it caches the arrow and particle transforms and the arrow height
	/// that the coroutines use every frame, then subscribes the press and release handlers to the
	/// game field.
	/// </summary>
	public void Init()
	{
		if(_dragArrowNormalSpriteId < 0)
		{
			_dragArrowNormalSpriteId = DragArrow.GetSpriteIdByName("dragArrow");
			_dragArrowPierceSpriteId = DragArrow.GetSpriteIdByName("dragArrowPierce");
		}
		_dragArrowTransform = DragArrow.transform;
		_dragArrowGO = DragArrow.gameObject;
		_dragPSTransform = DragPS.transform;
		_arrowHeight = DragArrow.CurrentSprite.GetBounds().size.y;
		
		SolvaraMonoSingleton<GameField>.Instance.GameFieldUIItem.OnDown += HandlePlayFieldOnDown;
		SolvaraMonoSingleton<GameField>.Instance.GameFieldUIItem.OnRelease += HandlePlayFieldOnRelease;
	}
	
	/// <summary>
	/// Applies a remote player's pull. The magnitude and rotation go into shared fields so a
	/// running network coroutine picks them up, and a new coroutine starts only if none is live.
	/// </summary>
	public void OnNetworkReceiveArrowDrag(float magnitude, float rotation)
	{
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null) return;
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) return;
		
		_isDragging = true;
		_dragMagnitudeBuf = magnitude;
		_networkTargetRotation = rotation;
		if(_handleNetworkDragginArrowJob == null || _handleNetworkDragginArrowJob.Completed)
		{
			_handleNetworkDragginArrowJob = Job.Make(HandleNetworkOthersDraggingArrowCoroutine());
		}
	}
	
	/// <summary>
	/// Starts an AI drag that reuses the player coroutine with input checks off, so worldPos is
	/// taken as the pull vector. A drag already running is left in place and just sees the new
	/// vector.
	/// </summary>
	public void AIDragArrow(Vector2 worldPos)
	{
		_isDragging = true;
		_downPosition = worldPos;
		if(_handleDraggingArrowJob == null)
		{
			_handleDraggingArrowJob = Job.Make(HandleDraggingArrowCoroutine(false));
		}
	}
	
	/// <summary>
	/// Ignored when input is off, when the local player does not own the active unit, or when that
	/// unit is missing or has already moved.
	/// </summary>
	void HandlePlayFieldOnDown()
	{
		if(_enableUserInput == false)
			return;
		
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit == false)
			return;
		
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null) return;
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) return;
		_isDragging = true;
		_downPosition = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
		// Any earlier drag job is killed before a new one starts, so two loops never drive the
		// arrow at once.
		if(_handleDraggingArrowJob != null)
		{
			_handleDraggingArrowJob.Kill();
		}
		_handleDraggingArrowJob = Job.Make(HandleDraggingArrowCoroutine(true));
	}
	
	void HandlePlayFieldOnRelease()
	{
		if(_enableUserInput == false)
			return;
		
		// The release only fires while a drag is marked active.
		if(_isDragging == false) return;
		
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit == false)
			return;
		
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null) return;
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) return;
		// Clearing the flag here ends the drag coroutine on its next frame, which then hides the
		// arrow and stops the effects.
		_isDragging = false;
		WanJiaQiu playerUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
		if(playerUnit != null)
		{
			AttackMovePlayerUnit(playerUnit);
		}
	}
	
	/// <summary>
	/// With checkInput true, the pull is measured each frame from the press point to the current
	/// pointer; with false, _downPosition is used as a fixed pull vector.
	/// </summary>
	IEnumerator HandleDraggingArrowCoroutine(bool checkInput = true)
	{		
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
		{
			// A positive FlyingStack swaps in the pierce arrow sprite.
			if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.StatusControl.Parameters.FlyingStack > 0)
			{
				DragArrow.SetSprite(_dragArrowPierceSpriteId);
			}
			else
			{
				DragArrow.SetSprite(_dragArrowNormalSpriteId);
			}
		}
		DragPS.Play();

		if(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn)
			DragAudioSrc.Play();
	
		// Runs once per frame until the drag flag is cleared or there is no active unit.
		while(_isDragging && SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
		{
			Vector2 diff = Vector2.zero;
			if(checkInput)
			{
				// Pulling away from the press point gives a vector pointing the opposite way, so
				// the shot goes against the drag.
				diff = _downPosition - (Vector2)tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
			}
			else //Simulated AI drag 
			{
				diff = _downPosition;
			}
			
			_dragMagnitudeBuf = diff.magnitude;
			
			if(_dragMagnitudeBuf > MIN_LENGTH_OF_PULL)
			{
				_dragArrowGO.SetActive(true);
				// Starts the shake only once past the minimum pull, and only if no shake job is
				// running.
				if(_handleActiveUnitVibrationJob == null || _handleActiveUnitVibrationJob.Running == false)
				{					
					_handleActiveUnitVibrationJob = Job.Make(HandleActiveUnitVibrationCoroutine(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit));
				}
			}
			else 
			{
				_dragArrowGO.SetActive(false);
				if(_handleActiveUnitVibrationJob != null)
				{
					_handleActiveUnitVibrationJob.Kill();
				}
			}

			// Lerp clamps its fraction, so the Y scale is 2 * pull / _arrowHeight up to a pull of
			// 350. The drawn arrow is twice the pull: a pull of 200 gives an arrow 400 units long.
			float yScale = Mathf.Lerp(0, MAX_LENGTH_OF_PULL/_arrowHeight, _dragMagnitudeBuf/MAX_LENGTH_OF_PULL) * 2;
			Vector2 dragArrowScale = (Vector2)DragArrow.scale;
			dragArrowScale.y = yScale;
			DragArrow.scale = dragArrowScale;
			_dragArrowTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward * 1.1f;
			_dragPSTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward;
			// Emission is 0 below the minimum pull and tops out at a pull of 350, where (350 -
			// 100) / 350 gives about 107 particles per second.
			DragPS.emissionRate = Mathf.Lerp(0, 150.0f, (_dragMagnitudeBuf - MIN_LENGTH_OF_PULL)/MAX_LENGTH_OF_PULL);
			
			float rotation = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
			// Atan2 gives the angle from +X; subtracting 90 aims the sprite's Y axis, the axis the
			// scale stretches, along the pull.
			_dragArrowTransform.rotation = Quaternion.Euler(0,0,rotation-90.0f);			
			
			
			// Pitch rises from 2 to 3 and volume from 0 to 0.35 as the pull goes from 0 to 350.
			DragAudioSrc.pitch = Mathf.Lerp(2, 3, _dragMagnitudeBuf/MAX_LENGTH_OF_PULL);
			DragAudioSrc.volume = Mathf.Lerp(0, 0.35f, _dragMagnitudeBuf/MAX_LENGTH_OF_PULL);
			// In the two networked modes the angle and pull are sent every frame, but only once
			// past the minimum.
			if(CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
			{
				if(_dragMagnitudeBuf > MIN_LENGTH_OF_PULL)
				{
					SolvaraMonoSingleton<CoreGameNetworkController>.Instance.UpdateAngle(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitIdx, _dragMagnitudeBuf, rotation);
				}
			}
			yield return null;
		}
		
		DragAudioSrc.Stop();
		DragPS.Stop();
		_dragArrowGO.SetActive(false);
		if(_handleActiveUnitVibrationJob != null)
		{
			_handleActiveUnitVibrationJob.Kill();
		}
		_handleActiveUnitVibrationJob = null;
		// Clearing the job reference lets AIDragArrow start a fresh drag, since it only starts one
		// when this is null.
		_handleDraggingArrowJob = null;
	}
	
	
	/// <summary>
	/// Mirrors the drag loop for a remote player's unit, but reads magnitude and angle from the
	/// fields set by OnNetworkReceiveArrowDrag and plays no sound.
	/// </summary>
	IEnumerator HandleNetworkOthersDraggingArrowCoroutine()
	{		
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
		{
			_dragArrowTransform.rotation = Quaternion.Euler(0,0,_networkTargetRotation-90.0f);			
			// This path picks the pierce sprite from IsFlying rather than FlyingStack.
			if(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.StatusControl.Parameters.IsFlying)
			{
				DragArrow.SetSprite(_dragArrowPierceSpriteId);
			}
			else 
			{
				DragArrow.SetSprite(_dragArrowNormalSpriteId);
			}
		}
		DragPS.Play();
		while(_isDragging && SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
		{
			if(_dragMagnitudeBuf > MIN_LENGTH_OF_PULL)
			{
				_dragArrowGO.SetActive(true);
				if(_handleActiveUnitVibrationJob == null || _handleActiveUnitVibrationJob.Running == false)
				{					
					_handleActiveUnitVibrationJob = Job.Make(HandleActiveUnitVibrationCoroutine(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit));
				}
			}
			else 
			{
				_dragArrowGO.SetActive(false);
				if(_handleActiveUnitVibrationJob != null)
				{
					_handleActiveUnitVibrationJob.Kill();
				}
			}
	
			float yScale = Mathf.Lerp(0, MAX_LENGTH_OF_PULL/_arrowHeight, _dragMagnitudeBuf/MAX_LENGTH_OF_PULL) * 2;
			Vector2 dragArrowScale = (Vector2)DragArrow.scale;
			// Scale and rotation ease toward the received values by Time.deltaTime * 3 each frame,
			// so the arrow moves smoothly between network updates.
			dragArrowScale.y = Mathf.Lerp(dragArrowScale.y, yScale, Time.deltaTime*3);
			DragArrow.scale = dragArrowScale;
			_dragArrowTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward * 1.1f;
			
			_dragArrowTransform.rotation = Quaternion.Lerp(_dragArrowTransform.rotation,Quaternion.Euler(0,0,_networkTargetRotation-90.0f), Time.deltaTime*3);			
		
			
			_dragPSTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward;
			DragPS.emissionRate = Mathf.Lerp(0, 150.0f, (_dragMagnitudeBuf - MIN_LENGTH_OF_PULL)/MAX_LENGTH_OF_PULL);
			yield return null;
		}
		
		DragPS.Stop();
		
		_dragArrowGO.SetActive(false);
		if(_handleActiveUnitVibrationJob != null)
		{
			_handleActiveUnitVibrationJob.Kill();
		}
		_handleActiveUnitVibrationJob = null;
	}
	
	/// <summary>
	/// Player release path: the pull vector is the press point minus the pointer's world position
	/// at release.
	/// </summary>
	private void AttackMovePlayerUnit(WanJiaQiu playerUnit)
	{
		Vector2 dragAngleAndPwr = _downPosition - (Vector2)tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
		AttackMovePlayerUnit(playerUnit, dragAngleAndPwr);
	}
	
	/// <summary>
	/// Fires the unit along the normalised pull, with power scaled between the two limits. When
	/// sendThroughNetwork is false, the shot is not forwarded.
	/// </summary>
	public void AttackMovePlayerUnit(WanJiaQiu playerUnit, Vector2 dragAngleAndPwr, bool returnIfLessThanMinPull = true, bool sendThroughNetwork = true)
	{
		if(playerUnit.HasMadeMoveYet) return;
		
		_isDragging = false;
		float length = dragAngleAndPwr.magnitude;
		// With returnIfLessThanMinPull true, a short pull is dropped with no move made, though the
		// drag flag is already cleared.
		if(returnIfLessThanMinPull && length < MIN_LENGTH_OF_PULL) return;
		Vector2 normalizedDir = dragAngleAndPwr / length;
		// Maps pulls of 100 to 350 onto 0 to 1. A pull of 225 gives (225 - 100) / 250 = 0.5, and
		// longer pulls clamp to 1.
		float clampedLength = Mathf.Clamp01((length - MIN_LENGTH_OF_PULL) / (MAX_LENGTH_OF_PULL - MIN_LENGTH_OF_PULL));
		playerUnit.AttackMove(normalizedDir, clampedLength, false); 
		if(sendThroughNetwork)
		{
			if(CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
			{
				if(SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit)
				{
					// Only the owner of the active unit sends the raw pull vector.
					SolvaraMonoSingleton<CoreGameNetworkController>.Instance.ReleaseShot(dragAngleAndPwr);
				}
			}
		}
		

		_dragMagnitudeBuf = 0;
		// The release effect and screen shake play only for a pull of at least the minimum; a
		// clamped power of 0.5 shakes at Lerp(7, 20, 0.5) = 13.5.
		if(length >= MIN_LENGTH_OF_PULL)
		{
			ReleaseShotEffect.Activate(playerUnit);
			SolvaraMonoSingleton<GameField>.Instance.ShakeField(Mathf.Lerp(7.0f, 20.0f, clampedLength));
		}
	}
	
	public void ForceTurnOver()
	{
		// Ends the turn with a zero vector and the minimum-pull check off, so the unit's move is
		// made regardless of pull length.
		AttackMovePlayerUnit(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, Vector3.zero, false);
	}
	
	/// <summary>
	/// Stops every drag loop on its next frame without firing.
	/// </summary>
	public void CancelDrag()
	{
		_isDragging = false;
	}
	
	/// <summary>
	/// Shakes the unit's sprite sideways while the drag lasts, with offset = sin(t * 50) * pull /
	/// 30. A pull of 350 or more swings about 11.7 units, and X is reset to 0 on exit.
	/// </summary>
	IEnumerator HandleActiveUnitVibrationCoroutine(WanJiaQiu unit)
	{
		Transform t = unit.SpriteParentTransform;
		float timeOffset = 0.0f;
		Vector3 buf = t.localPosition;
		while(_isDragging)
		{
			float mag = Mathf.Clamp(_dragMagnitudeBuf, 0, MAX_LENGTH_OF_PULL);
			buf.x = Mathf.Sin(timeOffset*50.0f)*mag/30f;
			t.localPosition = buf;
			timeOffset += Time.deltaTime;
			yield return null;
		}
		buf.x = 0;
		t.localPosition = buf;
	}
}
