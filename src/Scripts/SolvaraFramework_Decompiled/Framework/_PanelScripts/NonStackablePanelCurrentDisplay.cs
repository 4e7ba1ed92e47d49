/// <summary>
/// A single shared slot for the non-stackable panel now displayed.
/// </summary>
public static class NonStackablePanelCurrentDisplay {
	public static PanelBase					CurrentDisplayedPanel;
}
