/*
 * Plays game sound effects and music in response to gameplay events, and saves whether each is on.
 * Awake publishes the singleton, restores both settings from PlayerPrefs, and subscribes handlers
 * for item changes, level-ups, timed entity builds and fireworks. Update plays idle sounds from
 * time to time for entities the player owns. The static toggles and sound-handle helpers can be
 * called from anywhere, but music control runs its delayed mute coroutine through the singleton,
 * so Awake must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK
{
	public class SoundManager : MonoBehaviour 
	{
		/// <summary>
		/// Set in Awake; the static music helpers dereference it.
		/// </summary>
		public static SoundManager instance;

		/// <summary>
		/// Mirrors the "SFX" preference; the event handlers play nothing while it is false.
		/// </summary>
		public static bool sfx {get; private set;}
		public static bool music {get; private set;}

		[SerializeField] protected ItemSound[] soundsOnGet;
		[SerializeField] protected ItemSound[] soundsOnSpend;
		[SerializeField] protected EntitySound[] soundsOnIdle;
		[SerializeField] protected string congrats;

		/// <summary>
		/// Clocks.time value at or after which Update may try the next idle sound.
		/// </summary>
		private long nextAnimalSound;

		[Serializable]
		protected class ItemSound 
		{
			[Id(typeof(ItemDatabase))] public int id;
			public string soundID;
		}

		[Serializable]
		protected class EntitySound 
		{
			[Id(typeof(EntityDatabase))] public int id;
			public string soundID;
		}

		private void Awake()
		{
			// Must come before InitializeSettings, because ToggleMusic reaches PlayMusic or
			// StopMusic, and both use instance.
			instance = this;
			InitializeSettings();

			Player.Current.Items.ItemUpdatedEventEnd += OnItemUpdate;
			
			Player.OnLevelUp += OnLevelUp;

			EntityBuilder.OnGlobalBuilt += OnEntityBuild;
			FestivalFireworks.OnFireworksPlay += PlayCongrats;

			// The first idle sound waits 10 Clocks.time units after startup.
			nextAnimalSound = Clocks.time + 10;
		}

		private void OnDestroy()
		{
			Player.OnLevelUp -= OnLevelUp;
			EntityBuilder.OnGlobalBuilt -= OnEntityBuild;
			FestivalFireworks.OnFireworksPlay -= PlayCongrats;
		}

		private void OnLevelUp(Player player)
		{
			PlayCongrats();
		}

		private void PlayCongrats()
		{
			if(sfx && Player.Current.Loaded)
				AudioController.Play(congrats);
		}

		private void Update()
		{
			if (!Player.Current.Loaded || nextAnimalSound > Clocks.time || soundsOnIdle.Length == 0) return;
			// Random.Range with ints excludes the upper bound, so any entry of soundsOnIdle can be
			// picked.
			var animalSound = soundsOnIdle[UnityEngine.Random.Range(0, soundsOnIdle.Length)];
			var entity = Player.Current.Entities.GetEntities(animalSound.id);
			// Plays only when the player owns at least one entity with that id, then waits 7
			// units; otherwise a new random pick is tried 1 unit later.
			if (entity.Count > 0)
			{
				AudioController.Play(animalSound.soundID);
				nextAnimalSound = Clocks.time + 7;
			}
			else
				nextAnimalSound = Clocks.time + 1;
		}

		private void OnEntityBuild(EntityBase ent, bool timed)
		{
			if(sfx && timed && Player.Current.Loaded)
				AudioController.Play(congrats);
		}

		private void OnItemUpdate(int id, int count, UnityEngine.GameObject _gameObject, DisplayType _type, bool _isFirstTime)
		{
			// Positive counts use soundsOnGet, negative counts use soundsOnSpend, and zero plays
			// nothing; every matching entry plays, so duplicate ids play several sounds.
			if(!sfx || !Player.Current.Loaded) return;

			if(count > 0)
			{
				foreach(var a in soundsOnGet)
				{
					if(a.id == id)
						AudioController.Play(a.soundID);
				}
			}
			else if(count < 0)
			{
				foreach(var a in soundsOnSpend)
				{
					if(a.id == id)
						AudioController.Play(a.soundID);
				}
			}
		}

		public static void ToggleSound(bool value)
		{
			sfx = value;

			// Mutes or restores the whole SFX category and saves the choice, so InitializeSettings
			// restores it on the next launch.
			AudioController.SetCategoryVolume("SFX", sfx ? 1 : 0);

			UnityEngine.PlayerPrefs.SetInt("SFX", sfx ? 1 : 0);
			UnityEngine.PlayerPrefs.Save();
		}

		public static void ToggleMusic(bool value)
		{ 
			music = value;

			if(music)
				PlayMusic();
			else
				StopMusic();

			UnityEngine.PlayerPrefs.SetInt("Music", music ? 1 : 0);
			UnityEngine.PlayerPrefs.Save();
		}

		private static void PlayMusic()
		{
			AudioController.SetCategoryVolume("Music", 1f);
			// Always plays the first audio item in the "Music" category.
			AudioController.PlayMusic(AudioController.GetCategory("Music").AudioItems[0].Name);

			// Cancels a pending StopMusicRoutine so it cannot zero the volume of music that was
			// just restarted.
			instance.StopCoroutine("StopMusicRoutine");
		}

		private static void StopMusic()
		{
			AudioController.StopMusic(1);
			// Coroutines cannot start on an inactive object, so in that case the volume drops at
			// once instead of after the one-second delay.
			if (instance.gameObject.activeInHierarchy)
			{
				instance.StopCoroutine("StopMusicRoutine");
				instance.StartCoroutine("StopMusicRoutine");
			}
			else
				AudioController.SetCategoryVolume("Music", 0);
		}

		private IEnumerator StopMusicRoutine()
		{
			yield return new UnityEngine.WaitForSeconds(1f);
			AudioController.SetCategoryVolume("Music", 0);
		}

		private static void InitializeSettings()
		{
			// Missing keys default to 1, so sound and music start enabled on the first launch.
			if(!UnityEngine.PlayerPrefs.HasKey("SFX"))
				UnityEngine.PlayerPrefs.SetInt("SFX", 1);
			if(!UnityEngine.PlayerPrefs.HasKey("Music"))
				UnityEngine.PlayerPrefs.SetInt("Music", 1);

			var sfx = UnityEngine.PlayerPrefs.GetInt("SFX") == 1;
			var music = UnityEngine.PlayerPrefs.GetInt("Music") == 1;

			ToggleSound(sfx);
			ToggleMusic(music);
		}


		public static void SustainSound(ref PoolableReference<AudioObject> sound, string audioItemName, Vector3 position)
		{
			AudioObject obj = null;
			if(sound != null) obj = sound.Get();
			// Starts a new sound only when there is no handle, the pooled object is gone, or it
			// has finished; a sound still playing is just moved, so calling this every frame keeps
			// one continuous sound.
			if(obj == null || !obj.IsPlaying())
			{
				sound = new PoolableReference<AudioObject>(AudioController.Play(audioItemName, position));
			}
			else
			{
				obj.transform.position = position;
			}
		}

		public static bool InterruptSound(ref PoolableReference<AudioObject> sound)
		{
			AudioObject obj = null;
			if (sound != null) obj = sound.Get();
			// Returns true only if a playing sound was stopped; returns false for a null, gone or
			// finished handle.
			if (obj != null && obj.IsPlaying())
			{
				obj.Stop();
				return true;
			}
			return false;
		}

		public static bool FadeOutSound(ref PoolableReference<AudioObject> sound)
		{
			AudioObject obj = null;
			if (sound != null) obj = sound.Get();
			if (obj != null && obj.IsPlaying())
			{
				// Marks the object to stop once the fade ends, so it does not stay playing
				// silently.
				obj.stopAfterFadeOut = true;
				obj.FadeOut(1);
				return true;
			}
			return false;
		}
	}
}
