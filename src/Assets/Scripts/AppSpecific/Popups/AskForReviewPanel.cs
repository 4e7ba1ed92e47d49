/*
 * A popup asking the player to review the app. Each button saves a new
 * AskForReviewHibernateTimestamp to local data and, when analytics are on, logs its choice. Ok and
 * No both set int.MaxValue and call StopAskForReview, and Ok also opens the store page; Remind
 * sets the server timestamp plus 21600.
 */
using UnityEngine;

public class AskForReviewPanel : StackablePanel<AskForReviewPanel> 
{
	[SerializeField]private tk2dUIItem _okBtn, _remindBtn, _noBtn;
	private bool _isInitialised = false;

	/// <summary>
	/// Handlers are wired on the first show only, so showing the panel again doesn't attach them
	/// twice.
	/// </summary>
	public override void AnimateIn(float offset = 0.0f)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_okBtn.OnClick += HandleOkOnClick;
            _remindBtn.OnClick += HandleRemindOnClick;
            _noBtn.OnClick += HandleNoOnClick;
		}
	}

	private void HandleOkOnClick()
	{
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp = int.MaxValue;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        if (GameGlobals.ActivateAnalytics)
        {
            GA.API.Design.NewEvent("Review: Ok");
            Mixpanel.SendEvent("Review", new string[] { "Type" }, new object[] { "Ok" });
        }

        Application.OpenURL(GameGlobals.APP_STORE_URL);

		AnimateOut(true);

        SolvaraMonoSingleton<UserDataService>.Instance.StopAskForReview();
	}

    private void HandleRemindOnClick()
    {
        // Unlike Ok and No, this sets a finite timestamp 21600 past the server time and leaves
        // StopAskForReview uncalled.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp + 21600;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        if (GameGlobals.ActivateAnalytics)
        {
            GA.API.Design.NewEvent("Review: Remind");
            Mixpanel.SendEvent("Review", new string[] { "Type" }, new object[] { "Remind" });
        }

        AnimateOut(true);
    }

    private void HandleNoOnClick()
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp = int.MaxValue;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        if (GameGlobals.ActivateAnalytics)
        {
            GA.API.Design.NewEvent("Review: No");
            Mixpanel.SendEvent("Review", new string[] { "Type" }, new object[] { "No" });
        }

        AnimateOut(true);

        SolvaraMonoSingleton<UserDataService>.Instance.StopAskForReview();
    }
}
