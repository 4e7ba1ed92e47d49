/// <summary>
/// Ten shared slots that StackablePanel instances claim while showing, indexed by stack id.
/// </summary>
public static class StackablePanelStacks {
	public static PanelBase[]				Stacks			= new PanelBase[10];
}
