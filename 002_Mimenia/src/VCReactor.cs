using System;
using Mimenia.SDK;
using UnityEngine;

[Serializable]
public class VCPackBase
{
	public GameVersion UpdateTo = GameVersion.Current;
}

/// <summary>
/// Скрипт, с помощью которого можно привязываться к версиям игры и вызывать определенные методы
/// </summary>
public abstract class VCReactor<TPack> : MonoBehaviour where TPack : VCPackBase
{
	public TPack[] Packs = new TPack[0];

	/// <summary>
	/// Subscribed only while enabled; a disabled reactor misses version changes.
	/// </summary>
	protected virtual void OnEnable()
	{
		Player.OnVersionChanged += CallVersionChanged;
	}

	protected virtual void OnDisable()
	{
		Player.OnVersionChanged -= CallVersionChanged;
	}

	private void CallVersionChanged(Player _player, GameVersion _gameVersion)
	{
		// Runs on every version change. Packs apply in array order, only those whose UpdateTo is
		// above the loaded version and not above the current one.
		OnVersionChanged();

		foreach (var pack in Packs)
		{
			if (Player.VersionCurrent >= pack.UpdateTo && _player.VersionLoaded < pack.UpdateTo) ApplyPack(_player, pack);
		}
	}

	protected virtual void OnVersionChanged()
	{}
	protected virtual void ApplyPack(Player _player, TPack _pack)
	{}
}

/// <summary>
/// Скрипт, с помощью которого можно привязываться к версии игры и вызывать целевой метод
/// </summary>
public abstract class VCReactor : MonoBehaviour
{
	public GameVersion TargetVersion = GameVersion.Current;

	protected virtual void OnEnable()
	{
		Player.OnVersionChanged += CallVersionChanged;
	}

	protected virtual void OnDisable()
	{
		Player.OnVersionChanged -= CallVersionChanged;
	}

	private void CallVersionChanged(Player _player, GameVersion _gameVersion)
	{
		// Fires only when the change crosses TargetVersion: loaded version below it, current
		// version at or above it.
		if (_gameVersion < TargetVersion && GameVersion.Current >= TargetVersion) OnVersionChanged(_player);
	}

	/// <summary>
	/// Функция, которая срабатывает, когда игрока версия апается
	/// </summary>
	protected virtual void OnVersionChanged(Player _player)
	{}
}
