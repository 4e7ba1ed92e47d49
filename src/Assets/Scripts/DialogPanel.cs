/*
 * Builds a reusable modal dialog. Its title, message and button layout are computed by UpdatePanel
 * from the message's rendered height. Each button closes the panel when autoAnimateOut is set. The
 * panel is not destroyed after it animates out. AnimateIn hooks up the two click handlers, and
 * AnimateOut calls DeleteOnClickEvents on both buttons.
 */
using UnityEngine;

public class DialogPanel : StackablePanel<DialogPanel>
{
	#region Childs mounted on DialogPanel
	public GameObject TitleGO;
	public TMPro.TextMeshPro Title;
	public TMPro.TextMeshPro DialogBoxText;
	
	public tk2dUIItem OkBtn;
	public tk2dUIItem CancelBtn;
	public TMPro.TextMeshPro OkayButtonText;
	public TMPro.TextMeshPro CancelButtonText;
	public tk2dBaseSprite OkBtnFrame;
	public tk2dBaseSprite CancelBtnFrame;
	
	public tk2dSlicedSprite Background;
	public tk2dSprite Decal;
	#endregion

	#region Private
	/// <summary>
	/// Set by every UpdatePanel call. When false, the buttons leave closing to whatever other
	/// handlers were attached.
	/// </summary>
	private bool _autoAnimateOut = true;
	#endregion

	#region Overwrites
	protected override bool DestroyAfterAnimateOut
	{
		get { return false; }
	}
	#endregion

	#region Callbacks
	private void HandleOkBtnButtonPressedEvent()
	{
		if(_autoAnimateOut == true)
		{
			AnimateOut(true);
		}
	}

	private void HandleCancelBtnButtonPressedEvent()
	{
		// Ignores clicks while the cancel button is hidden, which happens when UpdatePanel got no
		// cancel text.
		if(CancelBtn.gameObject.activeSelf == false)
		{
			return;
		}

		if(_autoAnimateOut == true)
		{
			AnimateOut(true);
		}
	}
	#endregion

	#region Unity Callbacks
	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		// Removing the handlers before adding them keeps one subscription each, however many times
		// the panel is opened.
		OkBtn.OnClick -= HandleOkBtnButtonPressedEvent;
		CancelBtn.OnClick -= HandleCancelBtnButtonPressedEvent;

		OkBtn.OnClick += HandleOkBtnButtonPressedEvent;
		CancelBtn.OnClick += HandleCancelBtnButtonPressedEvent;
	}

	public override void AnimateOut(bool setInactive = false)
	{
		base.AnimateOut(setInactive);

		OkBtn.DeleteOnClickEvents();
		CancelBtn.DeleteOnClickEvents();
	}
	#endregion

	#region Public
	/// <summary>
	/// Null button text hides that button, but an empty string still shows it. A null or empty
	/// title selects the layout without a title.
	/// </summary>
	public void UpdatePanel(string title, string dialogBoxText, string okBtnText, string cancelBtnText = null, bool autoAnimateOut=true, bool colorBtns = false)
	{
		_autoAnimateOut = autoAnimateOut;

		// Every vertical position and the background height below are derived from this measured
		// height.
		float dialogTextHeight = Utility.CalculateTextHeight(DialogBoxText, dialogBoxText);

		float totalHeight = 0;

		if(title != null && title.Length > 0)
		{
			//first screen Where we have a blue title
			TitleGO.SetActive(true);
			Title.text = title;
			Vector3 titlePos = TitleGO.transform.localPosition;
			// The title sits half the text height above centre, plus 95 when any button is shown.
			titlePos.y = dialogTextHeight/2;

			if(okBtnText != null || cancelBtnText != null)
			{
				titlePos.y += 95;   
			}

			TitleGO.transform.localPosition = titlePos;

			Vector3 dialogBoxTextPos = DialogBoxText.transform.localPosition;
			dialogBoxTextPos.y = 10;
			if(okBtnText == null && cancelBtnText == null)
			{
				// With no buttons the text moves from y 10 down to y -80.
				dialogBoxTextPos.y -= 40 + 50; //top spacing and header space not necessary
			}
			DialogBoxText.transform.localPosition = dialogBoxTextPos;
			// For example, a title with text 100 high gives 400, and adding buttons gives 560.
			totalHeight += 300 + dialogTextHeight;
		}
		else  //second screen Message with no blue header 
		{
			
			TitleGO.SetActive(false);
			Vector3 dialogBoxTextPos = DialogBoxText.transform.localPosition;
			if(okBtnText == null && cancelBtnText == null)
			{
				dialogBoxTextPos.y = 0;
			}
			else
			{
				dialogBoxTextPos.y = 75;
			}
			DialogBoxText.transform.localPosition = dialogBoxTextPos;
			totalHeight += 160 + dialogTextHeight;
		}

		//third Area The Question the button and its text
		DialogBoxText.text = dialogBoxText;
		if(okBtnText != null)
		{
			OkayButtonText.text = okBtnText;
			Vector3 okBtnPos = OkBtn.transform.localPosition;
			// Buttons go 100 units below the text centre plus half its height; text at y 10 with
			// height 100 puts them at y -140.
			okBtnPos.y = DialogBoxText.transform.localPosition.y - 40 - 60 - dialogTextHeight/2;
			OkBtn.transform.localPosition = okBtnPos;
		}

		if(cancelBtnText != null)
		{
			CancelButtonText.text = cancelBtnText;
			Vector3 cancelBtnPos = CancelBtn.transform.localPosition;
			cancelBtnPos.y = DialogBoxText.transform.localPosition.y - 40 - 60 - dialogTextHeight/2;
			CancelBtn.transform.localPosition = cancelBtnPos;
		}

		if(okBtnText != null || cancelBtnText != null)
		{
			totalHeight += 160;
		}

		Background.dimensions = new Vector2(950, totalHeight);

		//building and fourth area  -----Decorations & Decals
		if(totalHeight < 520)
		{
			Decal.gameObject.SetActive(false);
		}
		else
		{
			Decal.gameObject.SetActive(true);
			Vector3 decalPosition = Decal.transform.localPosition;
			decalPosition.y = -(totalHeight-560)/2;
			Decal.transform.localPosition = decalPosition;
		}

		// Dialog panel buttons normally default to yellow (and their two types)
		// For some panels that refuel: 1- HP., 2- Stamina --Both started using colorBtns = true as a red /green pair 
		if(colorBtns == true)
		{
			OkBtnFrame.SetSprite("sliceSpriteButtonGreen");
			CancelBtnFrame.SetSprite("sliceSpriteButtonRed");
		}
		else
		{
			OkBtnFrame.SetSprite("sliceSpriteButtonOrange");
			// Without colorBtns, cancel copies the orange sprite id that was just set on OK.
			CancelBtnFrame.SetSprite(OkBtnFrame.spriteId);
		}

		ShowNumButtons (okBtnText != null, cancelBtnText != null);
	}

	private void ShowNumButtons(bool leftBtn, bool rightBtn)
	{
		OkBtn.gameObject.SetActive(leftBtn);
		CancelBtn.gameObject.SetActive(rightBtn);

		// Neither button is shown.
		if(leftBtn == false && rightBtn == false)
		{
			return;
		}

		if(leftBtn == true && rightBtn == true)
		{
			// With both buttons, cancel also takes the OK button's y and z, and the pair sits at x
			// -180 and 180.
			Vector3 curPos = OkBtn.transform.localPosition;
			curPos.x = -180;
			OkBtn.transform.localPosition = curPos;
			curPos.x = 180;
			CancelBtn.transform.localPosition = curPos;
			return;
		}

		if(leftBtn == true && rightBtn == false)
		{
			Vector3 curPos = OkBtn.transform.localPosition;
			curPos.x = 0;
			OkBtn.transform.localPosition = curPos;
			return;
		}

		// Only right Btn is show.
		if(leftBtn == false && rightBtn == true)
		{
			Vector3 curPos = CancelBtn.transform.localPosition;
			curPos.x = 0;
			CancelBtn.transform.localPosition = curPos;
		}
	}
	#endregion
}
