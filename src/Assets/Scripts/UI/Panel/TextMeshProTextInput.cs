/*
 * A text field drawn with TextMesh Pro. Tapping the button opens the touch keyboard, filled with
 * the current text. Update then polls that keyboard every frame: changed text goes through Text
 * and raises OnTextChange, until the keyboard reports done.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Text input field shown with TextMesh Pro: tapping it opens the on-screen keyboard,
/// what is typed there shows in the label and raises OnTextChange
/// </summary>
public class TextMeshProTextInput : SolvaraMonoBehaviour {

	[SerializeField]
	private tk2dUIItem _selectionBtn;
	[SerializeField]
	private TextMeshPro _inputLabel;
	[SerializeField]
	private GameObject _emptyDisplayTextGO;
	[SerializeField]
	private int _maxCharacterLength = 30;
	[SerializeField]
	private bool _isPasswordField;

	private string _text = string.Empty;
	private TouchScreenKeyboard _keyboard;

	public event Action<TextMeshProTextInput> OnTextChange;

	public string Text {
		get {
			return _text;
		}
		set {
			// Text is cut to _maxCharacterLength. With 30, a pasted 35-character string keeps its
			// first 30 characters, and a password field then shows 30 asterisks.
			_text = value.Length > _maxCharacterLength ? value.Substring(0, _maxCharacterLength) : value;
			_inputLabel.text = _isPasswordField ? new string('*', _text.Length) : _text;
			_emptyDisplayTextGO.SetActive(_text.Length == 0);
		}
	}

	private void Awake() {
		_selectionBtn.OnClick += HandleSelectionBtnOnClick;
	}

	private void HandleSelectionBtnOnClick() {
		if (TouchScreenKeyboard.isSupported) {
			_keyboard = TouchScreenKeyboard.Open(_text);
		}
	}

	private void Update() {
		if (_keyboard == null) {
			return;
		}

		// Only a real change is copied and reported, so OnTextChange does not fire every frame
		// while the keyboard is open.
		if (_keyboard.text != _text) {
			Text = _keyboard.text;
			if (OnTextChange != null) {
				OnTextChange(this);
			}
		}

		// Dropping the keyboard once it reports done stops the polling until the next tap.
		if (_keyboard.done) {
			_keyboard = null;
		}
	}
}
