/*
 * Coroutine helpers for tutorial steps. Each protected method starts a private iterator with
 * StartCoroutine and returns the Coroutine, so a sequence can yield on it. The three message
 * variants pause the game, show the message under black bars, add an OK button after one second,
 * and then wait for the input-up action before restoring everything. The other helpers poll a
 * predicate or a target's health once per frame, and two of them drive the tutorial bot through
 * m_manager and wait until it has done its job.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public partial class TutorialSequenceBase
{
	protected Coroutine ShowMessage(string message, exSpriteAnimClip anim = null, float textOffset = 0)
	{
		return StartCoroutine(CoroutineShowMessage(message, anim, textOffset));
	}
	
	IEnumerator CoroutineShowMessage(string message, exSpriteAnimClip anim = null, float textOffset = 0)
	{
		SystemTime.PauseGame();
		GetGui().HideMessageTop();
		GetGui().ShowBlackBars();
		GetGui().ShowMessage(message, (string)null, anim, textOffset);

		// The game is paused at this point, so the input poll below passes ignorePause as true.
		yield return Wait.ForTime(1, true);
		GetGui().ShowMessageButton("OK");
		
		yield return WaitUntil(() => m_playerData.GetInputUpAction(), true);
		
		// Teardown mirrors setup: hide the message and the bars, then unpause. Without UnPauseGame
		// the game would stay paused after the dialog.
		GetGui().HideMessage();
		GetGui().HideBlackBars();
		SystemTime.UnPauseGame();
	}

	protected Coroutine ShowMessage(string message, UnityEngine.Vector2 position, float margin = 0, exSpriteAnimClip anim = null, float textOffset = 0)
	{
		return StartCoroutine(CoroutineShowMessage(message, position, margin, anim, textOffset));
	}

	IEnumerator CoroutineShowMessage(string message, UnityEngine.Vector2 position, float margin = 0, exSpriteAnimClip anim = null, float textOffset = 0)
	{
		// This runs the same flow as the first overload, but places the message at position with
		// margin. Here the top message is hidden before the game is paused, the reverse of the
		// first overload.
		GetGui().HideMessageTop();
		SystemTime.PauseGame();
		GetGui().ShowBlackBars();
		GetGui().ShowMessage(message, (string)null, position, margin, anim, textOffset);
	
		yield return Wait.ForTime(1, true);
		GetGui().ShowMessageButton("OK");
		
		yield return WaitUntil(() => m_playerData.GetInputUpAction(), true);
		
		GetGui().HideMessage();
		GetGui().HideBlackBars();
		SystemTime.UnPauseGame();
	}

	protected Coroutine ShowMessageWithOffset(string message, UnityEngine.Vector2 offset, exSpriteAnimClip anim = null, float textOffset = 0)
	{
		return StartCoroutine(CoroutineShowMessageWithOffset(message, offset,  anim, textOffset));
	}

	/// <summary>
	/// This runs the same pause-and-OK flow, but the GUI places the message by offset.
	/// </summary>
	IEnumerator CoroutineShowMessageWithOffset(string message, UnityEngine.Vector2 offset, exSpriteAnimClip anim = null, float textOffset = 0)
	{
		GetGui().HideMessageTop();
		SystemTime.PauseGame();
		GetGui().ShowBlackBars();
		GetGui().ShowMessageWithOffset(message, offset, null, anim, textOffset);
	
		yield return Wait.ForTime(1, true);
		GetGui().ShowMessageButton("OK");
		
		yield return WaitUntil(() => m_playerData.GetInputUpAction(), true);
		
		GetGui().HideMessage();
		GetGui().HideBlackBars();
		SystemTime.UnPauseGame();
	}

	protected Coroutine WaitUntil(Func<bool> waitUnil, bool ignorePause = false)
	{
		return StartCoroutine(CoroutineWaitUntil(waitUnil, ignorePause));
	}

	IEnumerator CoroutineWaitUntil(Func<bool> waitUnil, bool ignorePause)
	{
		// The predicate is checked before each frame wait, so if it is already true the coroutine
		// ends without waiting a frame. ignorePause is forwarded to every frame wait.
		while (waitUnil() == false)
		{
			yield return Wait.ForEndOfFrame(ignorePause);
		}
	}

	protected Coroutine WaitWhile(Func<bool> waitWhile, bool ignorePause = false)
	{
		return StartCoroutine(CoroutineWaitWhile(waitWhile, ignorePause));
	}

	IEnumerator CoroutineWaitWhile(Func<bool> waitWhile, bool ignorePause)
	{
		while (waitWhile() == true)
		{
			yield return Wait.ForEndOfFrame(ignorePause);
		}
	}

	protected Coroutine WaitWhileHeroDestroysProp(PropHitable prop)
	{
		return StartCoroutine(CoroutineHeroDestroyProp(prop));
	}

	IEnumerator CoroutineHeroDestroyProp(PropHitable prop)
	{
		// A null prop ends the coroutine at once, and the bot gets no command.
		if (prop == null)
		{
			yield break;
		}
		
		m_manager.SetBotAttackTarget(prop.gameObject);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.SmashProps);

		yield return WaitUntilDead(prop.gameObject);
		
		// The bot goes back to Stationary only after the prop's health stops being alive or the
		// object is gone.
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.Stationary);
	}

	protected Coroutine WaitWhileHeroMovesToRoom(string mapNodeName)
	{
		return StartCoroutine(CoroutineHeroMoveToRoom(mapNodeName));
	}

	IEnumerator CoroutineHeroMoveToRoom(string mapNodeName)
	{
		m_manager.SetBotTargetRoom(mapNodeName);
		m_manager.SetBotCommand(SystemTutorial.eBotCommand.MoveToRoom);

		// Both checks must hold: the manager must report the target node as the current room, and
		// that room must report IsFullyInRoom. A matching node name alone does not end the wait.
		yield return WaitUntil(() => m_manager.GetCurrentRoomNodeName() == mapNodeName && CurrentRoom.IsFullyInRoom(), false);
	}

	protected Coroutine WaitUntilDead(GameObject obj)
	{
		return StartCoroutine(CoroutineWaitUntilDead(obj));
	}

	IEnumerator CoroutineWaitUntilDead(GameObject obj)
	{
		if (obj == null)
		{
			yield break;
		}

		var health = obj.GetComponent<Health>();

		// The loop stops when the object is destroyed (Unity's overloaded null check), has no
		// Health component, or stops being alive. An object without Health finishes without
		// waiting a frame.
		while (obj != null && health != null && health.IsAlive())
		{
			yield return Wait.ForEndOfFrame(false);
		}
	}

}
