/*
 * The camera's pan position lives in its transform's local position, and every write goes through
 * ClampToBounds. SetBounds and SetZoom re-clamp at once, so new world or zoom limits take effect
 * without a drag.
 */
using UnityEngine;

/// <summary>
/// Moves the adventure map camera: dragging pans it, PanTo centres it on a map position,
/// always keeping the view inside the current world's bounds and zoom limits
/// </summary>
public class CameraPinchZoom : SolvaraMonoSingleton<CameraPinchZoom>
{
	private int _xBounds;
	private int _yBounds;
	private float _zoomMin = 1f;
	private float _zoomMax = 1f;
	/// <summary>
	/// Changed only by clamping into the zoom limits in SetZoom, so it stays 1 unless those limits
	/// exclude 1.
	/// </summary>
	private float _zoom = 1f;
	private Vector3 _lastMousePosition;
	/// <summary>
	/// The running animated pan; PanTo destroys it first, so a drag stops it.
	/// </summary>
	private Tween _panTween;

	public void SetBounds(int xBounds, int yBounds)
	{
		_xBounds = xBounds;
		_yBounds = yBounds;
		transform.localPosition = ClampToBounds(transform.localPosition);
	}

	public void SetZoom(float zoomMin, float zoomMax)
	{
		_zoomMin = zoomMin;
		_zoomMax = zoomMax;
		_zoom = Mathf.Clamp(_zoom, _zoomMin, _zoomMax);
		transform.localPosition = ClampToBounds(transform.localPosition);
	}

	public void PanTo(Vector3 position, bool immediate)
	{
		if (_panTween != null)
		{
			_panTween.destroy();
			_panTween = null;
		}

		Vector3 target = ClampToBounds(position);
		if (immediate)
		{
			transform.localPosition = target;
		}
		else
		{
			_panTween = Go.to(transform, 0.7f, new TweenConfig().localPosition(target, false).setEaseType(EaseType.QuadInOut));
		}
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			_lastMousePosition = Input.mousePosition;
		}
		else if (Input.GetMouseButton(0))
		{
			// Dividing by _zoom turns screen pixels into map units. The camera moves against the
			// finger, so the map follows it.
			Vector3 delta = (Input.mousePosition - _lastMousePosition) / _zoom;
			_lastMousePosition = Input.mousePosition;
			PanTo(transform.localPosition - delta, true);
		}
	}

	private Vector3 ClampToBounds(Vector3 position)
	{
		float halfWidth = tk2dCamera.Instance.ScreenExtents.width / _zoom / 2f;
		float halfHeight = tk2dCamera.Instance.ScreenExtents.height / _zoom / 2f;

		// A world narrower than the view is centred instead. For example, a width of 1024 at zoom
		// 1 with _xBounds 3000 keeps x within 512 to 2488; with _xBounds 800, x becomes 400.
		position.x = _xBounds > halfWidth * 2f ? Mathf.Clamp(position.x, halfWidth, _xBounds - halfWidth) : _xBounds / 2f;
		position.y = _yBounds > halfHeight * 2f ? Mathf.Clamp(position.y, halfHeight, _yBounds - halfHeight) : _yBounds / 2f;
		position.z = transform.localPosition.z;
		return position;
	}
}
