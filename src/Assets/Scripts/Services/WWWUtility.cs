using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Web server calls that are repeated until the caller's callback accepts the answer (returns true).
/// An answer line "maintenance:&lt;MaintenanceType&gt;:&lt;Title&gt;: &lt;message&gt;" raises OnMaintainence instead of reaching the callback.
/// </summary>
public static class WWWUtility
{
	public delegate void OnMaintainenceDelegate(MaintenanceType maintenanceType, string message);

	public static event OnMaintainenceDelegate OnMaintainence;

	private const string MAINTENANCE_PREFIX = "maintenance:";
	private const float RETRY_DELAY = 1.0f;

	/// <summary>
	/// GET the url, repeating (after a short wait) while the callback returns false.
	/// </summary>
	public static Job RepeatIfUnsucessfulJob(string url, Func<WWW, bool> callback)
	{
		return Job.Make(RequestCoroutine(url, null, false, false, callback));
	}

	/// <summary>
	/// POST the form to the url, repeating (after a short wait) while the callback returns false.
	/// </summary>
	public static Job RepeatIfUnsucessfulJob(string url, WWWForm form, Func<WWW, bool> callback)
	{
		return Job.Make(RequestCoroutine(url, form, false, false, callback));
	}

	/// <summary>
	/// POST the form to the url, showing the load spinner while waiting (showLoadSpinner) and,
	/// when the callback returns false, a dialog that retries on Ok (showRetryDialog; otherwise it retries after a short wait).
	/// </summary>
	public static Job DialogIfUnsucessfulJob(string url, WWWForm form, bool showLoadSpinner, bool showRetryDialog, Func<WWW, bool> callback)
	{
		return Job.Make(RequestCoroutine(url, form, showLoadSpinner, showRetryDialog, callback));
	}

	private static IEnumerator RequestCoroutine(string url, WWWForm form, bool showLoadSpinner, bool showRetryDialog, Func<WWW, bool> callback)
	{
		while (true)
		{
			if (showLoadSpinner)
				SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f);

			WWW www = (form == null) ? new WWW(url) : new WWW(url, form);
			yield return www;

			if (showLoadSpinner)
				SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);

			if (www.error == null && www.text.StartsWith(MAINTENANCE_PREFIX))
			{
				RaiseMaintenance(www.text.Substring(MAINTENANCE_PREFIX.Length));
				yield break;
			}

			if (callback(www))
				yield break;

			if (showRetryDialog)
			{
				bool retry = false;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Connection Error", "Unable to reach the server. Please check your connection and try again.", "Retry");
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () => retry = true;
				while (!retry)
					yield return null;
			}
			else
			{
				yield return new WaitForSeconds(RETRY_DELAY);
			}
		}
	}

	/// <summary>
	/// answer: "&lt;MaintenanceType&gt;:&lt;Title&gt;: &lt;message&gt;"
	/// </summary>
	private static void RaiseMaintenance(string answer)
	{
		int idx = answer.IndexOf(':');
		MaintenanceType maintenanceType = (MaintenanceType)Enum.Parse(typeof(MaintenanceType), answer.Substring(0, idx), true);
		if (OnMaintainence != null)
			OnMaintainence(maintenanceType, answer.Substring(idx + 1).Trim());
	}
}
