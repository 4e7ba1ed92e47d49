using System.Collections;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	// The lines of the stage 2-1-1 and 2-1-2 cutscenes are not in the first commit: these scenes only wait for the field.
	IEnumerator Cutscene2_1_1Coroutine()
	{
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
	}

	IEnumerator Cutscene2_1_2Coroutine()
	{
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
	}
}
