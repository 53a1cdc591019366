/*
 * Smallest tutorial sequence, which fades in and then straight back out.
 */
using System.Collections;

public class Tute0Template : TutorialSequenceBase
{
	public override IEnumerator CoroutineSequence()
	{
		yield return FadeIn();

		yield return FadeOut();
	}
}
