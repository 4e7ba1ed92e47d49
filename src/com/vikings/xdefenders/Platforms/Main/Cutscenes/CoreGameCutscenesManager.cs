using System.Collections;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	// The lines of the stage 2-1-1 and 2-1-2 cutscenes are not in the first commit: these scenes show nothing and hold
	// nothing, so the stage starts as one without a cutscene does.
	IEnumerator Cutscene2_1_1Coroutine()
	{
		yield break;
	}

	IEnumerator Cutscene2_1_2Coroutine()
	{
		yield break;
	}
}
