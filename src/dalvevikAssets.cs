/*
 * Holds the game's music clips and keeps itself alive across scene loads. Static helpers reach it
 * through the scene object named "_Assets". CrossFade maps a MusicType to one clip and hands it to
 * the scene's audio controller, and loading the menu level again cross-fades back to the theme.
 */
using UnityEngine;

public class dalvevikAssets : MonoBehaviour {
	
	public AudioClip themeMusic;
	public AudioClip gameplayMusic;
	public AudioClip winMusic;
	public AudioClip winShortMusic;
	public AudioClip loseMusic;
	public AudioClip loseShortMusic;
	public AudioClip warpHum;
	
	/// <summary>
	/// The values are spaced numbers, but CrossFade compares by member, so any value outside these
	/// six does nothing.
	/// </summary>
	public enum MusicType {
		Theme = 0,
		GamePlay = 10,
		Win = 20,
		WinShort = 25,
		Lose = 30,
		LoseShort = 35
	}
	
	void Start () {
		// Without this, the clips would be unloaded with the scene and OnLevelWasLoaded would not
		// run for later loads.
		DontDestroyOnLoad(this.gameObject);
	}
	
	// Leaving the game loads the main menu's level again, with its theme.
	void OnLevelWasLoaded(int level) {
		if (level == dalvevikNetworkController.menuLevel) {
			CrossFadeMusic(MusicType.Theme);
		}
	}
	
	public void CrossFade(MusicType musicType) {
		dalvevikAudioController ac = dalvevikAudioController.GetSceneAudioController();
		if (ac == null) {
			Debug.Log("Audio Controller not found.");
			return;
		}
		
		if (musicType == MusicType.Theme) {
			ac.CrossFadeMusic(themeMusic);
		} else if (musicType == MusicType.GamePlay) {
			ac.CrossFadeMusic(gameplayMusic);
		} else if (musicType == MusicType.Win) {
			ac.CrossFadeMusic(winMusic);
		} else if (musicType == MusicType.WinShort) {
			ac.CrossFadeMusic(winShortMusic);
		} else if (musicType == MusicType.Lose) {
			ac.CrossFadeMusic(loseMusic);
		} else if (musicType == MusicType.LoseShort) {
			ac.CrossFadeMusic(loseShortMusic);
		}
	}
	
	/// <summary>
	/// Returns false only when no "_Assets" object exists. It returns true even when the audio
	/// controller is missing, since CrossFade then just logs.
	/// </summary>
	public static bool CrossFadeMusic(MusicType musicType) {
		
		GameObject assetsGo = GameObject.Find("_Assets");
		if (assetsGo == null) {
			Debug.Log("_Assets not found.");
			return false;
		}
		
		dalvevikAssets assets = assetsGo.GetComponent<dalvevikAssets>();
		Debug.Log("Music: " + musicType);
		assets.CrossFade(musicType);
		
		return true;
	}
	
	/// <summary>
	/// Returns null when "_Assets" is absent.
	/// </summary>
	public static dalvevikAssets GetSceneAssets() {
		
		GameObject assetsGo = GameObject.Find("_Assets");
		if (assetsGo == null) {
			return null;
		}
		
		dalvevikAssets assets = assetsGo.GetComponent<dalvevikAssets>();
		return assets;
	}
	
}
