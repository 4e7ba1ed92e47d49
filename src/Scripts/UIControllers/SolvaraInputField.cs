using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// InputField that gives access to the on-screen keyboard it opened
/// </summary>
public class SolvaraInputField : InputField
{
    public TouchScreenKeyboard Keyboard
    {
        get
        {
            return m_Keyboard;
        }
    }
}
