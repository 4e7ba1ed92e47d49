/*
 * Shows a countdown for a limited-time IAP package on a left-bar item. The text is cleared when
 * the item has no package. The coroutine recomputes the remaining seconds from the server time
 * once per second. When time runs out, it waits one more second and then asks MainMenuTopBar to
 * rebuild the left bar.
 */
using UnityEngine;

public class LeftBarScrollItem : SolvaraMonoBehaviour
{
	public tk2dUIItem Btn;
	public tk2dSprite IconSprite;
	public TMPro.TextMeshPro DescriptionTextMesh;
	public IAPService.IAPPackage AssociatedIAPPackageData;

	/// <summary>
	/// Starting at -1 guarantees that the first pass writes the text.
	/// </summary>
	int _multipleOf60 = -1;

	System.Collections.IEnumerator _countdownEnumerator;

	public void StartCountdown()
	{
		if(AssociatedIAPPackageData != null)
		{
			_countdownEnumerator = CountdownCoroutine();
            StartCoroutine(_countdownEnumerator);
		}
		else
		{
			DescriptionTextMesh.text = string.Empty;
		}
	}

	public void StopCountdown()
	{
		if(_countdownEnumerator != null)
		{
			StopCoroutine(_countdownEnumerator);
			_countdownEnumerator = null;
		}
	}

    System.Collections.IEnumerator CountdownCoroutine()
	{
		int timeLeft = AssociatedIAPPackageData.EndTimestamp - SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

		while(timeLeft > 0)
		{
			timeLeft = AssociatedIAPPackageData.EndTimestamp - SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
		
			// Save resources generating strings consistently every second.
			int newMultiple = timeLeft % 60;
			// The text is rewritten only when timeLeft mod 60 differs from the stored value.
			if(newMultiple != _multipleOf60)
			{
				DescriptionTextMesh.text = Utility.SecondsToString(timeLeft);
				_multipleOf60 = newMultiple;
			}

            yield return new WaitForSeconds(1);
		}

        yield return new WaitForSeconds(1);

		SolvaraMonoSingleton<MainMenuTopBar>.Instance.UpdateLeftBarUI();
	}
}
