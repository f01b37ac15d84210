/*
 * Keeps pools of AudioSource clones of audioChannel for music, sound effects, voice chat and
 * speech, plus one microphone source and one voice output source. Each pool is used round-robin: a
 * clip plays on the current index, then the index advances and wraps to 0. Volumes are saved in
 * PlayerPrefs and reapplied on setup. Music fades run as coroutines guarded by per-channel
 * counters. Static helpers pack clips into 8-bit buffers for the network and rebuild clips from
 * them.
 */
using UnityEngine;
using System.Collections;

/*
 *  [dalvevikAudioController] provides methods to play SoundEffects and Music
 */

public class dalvevikAudioController : MonoBehaviour
{ 
	public GameObject audioChannel;
	/// <summary>
	/// Index of the channel the next PlayMusic call will use.
	/// </summary>
	private int currentMusicChannel;
	public GameObject[] musicChannels;
	public int musicChannelCount = 2;
	private float musicVolume = 1.0f;

	private int currentSoundEffectChannel;
	public GameObject[] soundEffectChannels;
	public int soundEffectChannelCount = 32;
	public int mobileSoundEffectChannelCount = 8;
	private float soundEffectsVolume = 1.0f;

	private int currentVoiceChatChannel;
	public GameObject[] voiceChatChannels;
	public int voiceChatChannelCount = 4;
	private float voiceChatVolume = 1.0f;

	public int speachChannelCount;
	public GameObject[] speachChannels;
	private float speachVolume = 1.0f;
	
	private GameObject audioChannelContainer;
	
	/// <summary>
	/// Lets Awake and CheckInitialized build the channels only once, whichever runs first.
	/// </summary>
	private bool initialized;
	public GameObject micObject;
	public AudioSource micAudioSource;
	public GameObject voiceObject;
	public AudioSource voiceAudioSource;
	/// <summary>
	/// Set by FadeOutAllMusic and cleared by PlayMusic, so repeated fade-out requests don't restart
	/// the fades.
	/// </summary>
	private bool fadeOutStarted = false;
	// Counts the fades started on each music channel; a fade runs only while it is the newest on
	// its channel, so a cross-fade soon after another stops the old fade instead of fighting it.
	private int[] musicFades;
	
	/// <summary>
	/// Fade step size and pause. At 0.05 each, a fade between 0 and 1 takes 20 steps, about one
	/// second.
	/// </summary>
	private float incrementPerStep = 0.05f;
	private float waitStep = 0.05f;
			
	void Awake()
	{
		if(!initialized)
		{
			Initialize();
		}
	}
	
	/// <summary>
	/// GetSceneAudioController calls this, so a caller that arrives before Awake still gets built
	/// channels.
	/// </summary>
	public void CheckInitialized()
	{
		if(initialized)
		{
			return;
		}
		Initialize();
	}
	
	private void Initialize()
	{
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		
		// The channels and voice sources must exist before the volume setters below, which index
		// every pool and voiceAudioSource.
		InitSoundEffectChannels();
		InitMusicChannels();
		InitVoiceChatChannels();
		InitSpeachChannels();
		InitVoiceChat();
		
		
		SetMusicVolume(PlayerPrefs.GetFloat("dalvevikAudioController_Music", 1.0f));
		SetSoundEffectsVolume(PlayerPrefs.GetFloat("dalvevikAudioController_SoundEffects", 1.0f));
		SetVoiceChatVolume(PlayerPrefs.GetFloat("dalvevikAudioController_VoiceChat", 1.0f));
		SetSpeachVolume(PlayerPrefs.GetFloat("dalvevikAudioController_Speach", 1.0f));
		
		// Set before the cross-fade, so that any CheckInitialized reached from it returns at once
		// instead of building everything again.
		initialized = true;
		
		// The scene controller comes with the main menu, the first scene: its theme starts.
		dalvevikAssets.CrossFadeMusic(dalvevikAssets.MusicType.Theme);
	}
	
	private void InitVoiceChat()
	{
		//Setup AudioSource for Microphone Audio Clips
		//A child of the dalvevikAudioController since this could be re-instantiated on any user
		micObject = (GameObject)GameObject.Instantiate(audioChannel);
		micObject.transform.position = Vector3.zero;
		micObject.transform.rotation = Quaternion.identity;
		micObject.transform.parent = transform;
		micObject.name = "AudioSource-Microphone";	
		micAudioSource = micObject.audio;
		
		//Setup AudioSource for Voice chat Audio Clips
		//A child of the dalvevikAudioController since this could be re-instantiated on any user
		voiceObject = (GameObject)GameObject.Instantiate(audioChannel);
		voiceObject.transform.position = Vector3.zero;
		voiceObject.transform.rotation = Quaternion.identity;
		voiceObject.transform.parent = transform;
		voiceObject.name = "AudioSource-Voice-Output";
		voiceAudioSource = voiceObject.audio;
	}
	
	/// <summary>
	/// Applies one level to all four categories, and each setter saves it.
	/// </summary>
	private void SetAll(float v)
	{
		Debug.Log("dalvevikAudioController SetAll: " + v);
		SetMusicVolume(v);
		SetSoundEffectsVolume(v);
		SetVoiceChatVolume(v);
		SetSpeachVolume(v);
	}
	
	public void SetMusicVolume(float v)
	{
		PlayerPrefs.SetFloat("dalvevikAudioController_Music", v);
		musicVolume = v;
		for(int i = 0; i < musicChannelCount; i++)
		{
			// Only looping channels take the new level. Channels fading out have loop cleared, so
			// their fade is not overridden.
			if(musicChannels[i].audio.loop)
			{
				musicChannels[i].audio.volume = v;
			}
		}
	}
	
	public float GetMusicVolume()
	{
		return musicVolume;	
	}
	
	public float GetSoundEffectsVolume()
	{
		return soundEffectsVolume;	
	}
	
	public float GetVoiceChatVolume()
	{
		return voiceChatVolume;	
	}
	
	public void SetSoundEffectsVolume(float v)
	{	
		PlayerPrefs.SetFloat("dalvevikAudioController_SoundEffects", v);
		soundEffectsVolume = v;
		for(int i = 0; i < soundEffectChannelCount; i++)
		{
			soundEffectChannels[i].audio.volume = v;
		}		
	}
	
	public void SetVoiceChatVolume(float v)
	{	
		PlayerPrefs.SetFloat("dalvevikAudioController_VoiceChat", v);
		voiceChatVolume = v;
		// The voice output source follows the voice chat level, but the microphone source does
		// not.
		voiceAudioSource.volume = v;
		for(int i = 0; i < voiceChatChannelCount; i++)
		{
			voiceChatChannels[i].audio.volume = v;
		}		
	}
	
	public void SetSpeachVolume(float v)
	{	
		PlayerPrefs.SetFloat("dalvevikAudioController_Speach", v);
		speachVolume = v;
		for(int i = 0; i < speachChannelCount; i++)
		{
			speachChannels[i].audio.volume = v;
		}		
	}
	
	private void InitMusicChannels()
	{
		// A count below 1 leaves the pool null with a count of 0, so the volume loops skip it.
		if(musicChannelCount < 1)
		{
			musicChannelCount = 0;
			musicChannels = null;
			return;
		}
		
		musicChannels = new GameObject[musicChannelCount];
		musicFades = new int[musicChannelCount];
		for(int i = 0; i < musicChannelCount; i++)
		{
			musicChannels[i] = (GameObject)GameObject.Instantiate(audioChannel);
			musicChannels[i].transform.position = Vector3.zero;
			musicChannels[i].transform.rotation = Quaternion.identity;
			musicChannels[i].transform.parent = transform;
			musicChannels[i].name = "AudioSource-Music-" + i;
		}
	}
	
	private void InitVoiceChatChannels()
	{
		currentVoiceChatChannel = 0;
		if(voiceChatChannelCount < 1)
		{
			voiceChatChannelCount = 0;
			voiceChatChannels = null;
			return;
		}
		
		voiceChatChannels = new GameObject[voiceChatChannelCount];
		for(int i = 0; i < voiceChatChannelCount; i++)
		{
			voiceChatChannels[i] = (GameObject)GameObject.Instantiate(audioChannel);
			voiceChatChannels[i].transform.position = Vector3.zero;
			voiceChatChannels[i].transform.rotation = Quaternion.identity;
			voiceChatChannels[i].transform.parent = transform;
			voiceChatChannels[i].name = "AudioSource-Voice-" + i;
		}
	}
	
	private void InitSpeachChannels()
	{
		if(speachChannelCount < 1)
		{
			speachChannelCount = 0;
			speachChannels = null;
			return;
		}
		
		speachChannels = new GameObject[speachChannelCount];
		for(int i = 0; i < speachChannelCount; i++)
		{
			speachChannels[i] = (GameObject)GameObject.Instantiate(audioChannel);
			speachChannels[i].transform.position = Vector3.zero;
			speachChannels[i].transform.rotation = Quaternion.identity;
			speachChannels[i].transform.parent = transform;
			speachChannels[i].name = "AudioSource-Speach-" + i;
		}
	}
	
	private void InitSoundEffectChannels()
	{
		int sfxCount = soundEffectChannelCount;
		currentSoundEffectChannel = 0;
		
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			sfxCount = mobileSoundEffectChannelCount;
			// The count is overwritten, so later loops and the wrap in PlaySoundEffect use the
			// smaller mobile pool.
			soundEffectChannelCount = sfxCount;
		}
		
		if(sfxCount < 1)
		{
			soundEffectChannelCount = 0;
			soundEffectChannels = null;
			return;
		}
		
		soundEffectChannels = new GameObject[sfxCount];
		for(int i = 0; i < sfxCount; i++)
		{
			soundEffectChannels[i] = (GameObject)GameObject.Instantiate(audioChannel);
			soundEffectChannels[i].transform.position = Vector3.zero;
			soundEffectChannels[i].transform.rotation = Quaternion.identity;
			soundEffectChannels[i].transform.parent = transform;
			soundEffectChannels[i].name = "AudioSource-Sound-" + i;
		}
	}
	
	public void PlayMusic(AudioClip music)
	{
		PlayMusic(music, musicVolume);	
	}
	
	public void PlayMusic(AudioClip music, float volume)
	{
		if(music == null)
		{
			Debug.Log ("Music clip was null");	
			return;
		}
		
		// A newly started track re-arms FadeOutAllMusic.
		fadeOutStarted = false;
		
		// The volume is set before Play, so a fade-in starting at 0 is silent from its first
		// sample.
		musicChannels[currentMusicChannel].audio.volume = volume;
		musicChannels[currentMusicChannel].audio.clip = music;
		musicChannels[currentMusicChannel].audio.loop = true;
		musicChannels[currentMusicChannel].audio.Play();
		// With two channels, calls alternate 0, 1, 0 and so on.
		currentMusicChannel++;
		if(currentMusicChannel >= musicChannelCount)
		{
			currentMusicChannel = 0;	
		}
	}
	
	public void FadeInMusic(AudioClip music)
	{
		// Captured before PlayMusic advances the index, so the fade targets the channel that just
		// started.
		int whichMusicChannel = currentMusicChannel;
		PlayMusic(music, 0.0f);
		StartCoroutine(FadeIn(whichMusicChannel));
	}
	
	public void CrossFadeMusic(AudioClip music)
	{
		// A single channel cannot overlap two tracks, so the new clip replaces the old one at once
		// with no fade.
		if(musicChannels.Length == 1)
		{
			PlayMusic(music);
			return;		
		}
		
		for(int i = 0; i < musicChannelCount; i++)
		{
			// With two channels and currentMusicChannel 1, channel 0 fades out while channel 1
			// takes the new clip at volume 0 and fades in. Clearing loop lets the old track end
			// instead of repeating.
			if(i != currentMusicChannel)
			{
				musicChannels[i].audio.loop = false;
				StartCoroutine(FadeOut(i));	
			}
		}		
		
		FadeInMusic(music);
	}
	
	public void FadeOutAllMusic()
	{
		if(fadeOutStarted)
		{
			return;
		}		
		fadeOutStarted = true;
		for(int i = 0; i < musicChannelCount; i++)
		{
			musicChannels[i].audio.loop = false;
			StartCoroutine(FadeOut(i));	
		}	
	}

	#region Coroutines
	IEnumerator FadeIn(int whichMusicChannel)
	{
		// Claims the newest fade on this channel. The one-frame wait lets any later fade started
		// this frame bump the counter, so this one stops.
		int fade = ++musicFades[whichMusicChannel];
        yield return null;
		// Stops when superseded or once musicVolume is reached. Clamp01 caps the level at 1.
		while(musicFades[whichMusicChannel] == fade && musicChannels[whichMusicChannel].audio.volume < musicVolume)
		{
	    	float v = Mathf.Clamp01(musicChannels[whichMusicChannel].audio.volume + incrementPerStep);
			musicChannels[whichMusicChannel].audio.volume = v;
			yield return new WaitForSeconds(waitStep);
		}
	}
	
	IEnumerator FadeOut(int whichMusicChannel)
	{
		int fade = ++musicFades[whichMusicChannel];
        yield return null;
		// A superseded fade-out exits without touching the volume.
		if(musicFades[whichMusicChannel] != fade)
		{
			yield break;
		}
	    // The fade always starts from musicVolume, so a channel partway through a fade-in jumps up
	    // to that level first.
	    musicChannels[whichMusicChannel].audio.volume = musicVolume;
		while(musicFades[whichMusicChannel] == fade && musicChannels[whichMusicChannel].audio.volume > 0.0f)
		{
	    	musicChannels[whichMusicChannel].audio.volume = Mathf.Clamp01(musicChannels[whichMusicChannel].audio.volume - incrementPerStep);
			yield return new WaitForSeconds(waitStep);
		}
	}
	#endregion
	
	public void PlayVoiceChat(AudioClip networkVoiceChat)
	{
		if(networkVoiceChat == null)
		{
			return;
		}
		
		// Voice clips play from the origin on the next voice channel in turn.
		voiceChatChannels[currentVoiceChatChannel].transform.position = Vector3.zero;
		voiceChatChannels[currentVoiceChatChannel].audio.clip = networkVoiceChat;
		voiceChatChannels[currentVoiceChatChannel].audio.Play();
		currentVoiceChatChannel++;
		if(currentVoiceChatChannel >= voiceChatChannelCount)
		{
			currentVoiceChatChannel = 0;	
		}		
	}
	
	public void PlaySoundEffect(AudioClip soundEffect)
	{
		// Falls back to the origin when there is no main camera.
		Vector3 forwardPosition = Vector3.zero;
		
		if(Camera.main != null)
		{
			forwardPosition = Camera.main.transform.position;
		}
		
		PlaySoundEffect(soundEffect, forwardPosition);
	}
	
	public void PlaySoundEffect(AudioClip soundEffect, Transform transformOfObject)
	{
		PlaySoundEffect(soundEffect, transformOfObject.position);
	}
	
	public void PlaySoundEffect(AudioClip soundEffect, Vector3 position)
	{
		if(soundEffect == null)
		{
			return;
		}
		
		// With 32 channels, the 33rd effect reuses channel 0 and replaces its clip even if it is
		// still playing.
		soundEffectChannels[currentSoundEffectChannel].transform.position = position;
		soundEffectChannels[currentSoundEffectChannel].audio.clip = soundEffect;
		soundEffectChannels[currentSoundEffectChannel].audio.Play();
	
		currentSoundEffectChannel++;
		if(currentSoundEffectChannel >= soundEffectChannelCount)
		{
			currentSoundEffectChannel = 0;	
		}
	}
	
	/// <summary>
	/// Output frame i takes source frame floor(i * cycleLength), channel by channel, with no
	/// averaging. For example, 44100 Hz down to 8000 Hz gives cycleLength 5.5125. One second of
	/// mono audio then becomes 8000 bytes.
	/// </summary>
	public static byte[] DownSampleToByteBuffer(AudioClip audioClip, int newFrequency, float length, out int newNumberofSamples)
	{
		//This takes an AudioClip and converts it to a byte array, reducing its raw data so it takes up less bandwidth to network
		// newFrequency is a number such as 44100 (CD quality) and 8000 (VOIP Quality)
		// length is in seconds; -1 makes it as long as the clip is
		// newNumberofSamples is an output which says how many samples were sent
		
		float[] sourceData = new float[audioClip.samples*audioClip.channels];
		audioClip.GetData(sourceData, 0);
		
		// A length of -1 means the whole clip.
		if(length == -1)
		{
			length = audioClip.length;
		}
		
		float cycleLength = (float)audioClip.frequency / newFrequency;
		// For 2 seconds at 8000 Hz, this gives 16000 frames. The buffer holds that many times the
		// channel count.
		newNumberofSamples =  Mathf.FloorToInt((length * newFrequency));
		int channelCount = newNumberofSamples * audioClip.channels;
		byte[] buf = new byte[channelCount];	
		for(int byteChannel = 0; byteChannel < channelCount; byteChannel++)
		{
			// Integer division gives the output frame. For stereo at cycleLength 5.5125, byte 5 is
			// frame 2, channel 1; floor(2 × 5.5125) = 11, so it reads source index 11 × 2 + 1 =
			// 23.
			float d = sourceData[Mathf.FloorToInt(byteChannel / audioClip.channels * cycleLength) * audioClip.channels + byteChannel % audioClip.channels];
			// Maps -1 to 0, 0 to 127 and 1 to 254.
			d = d * 127;
			buf[byteChannel] = (byte) (d + 127);
		}		
		return buf;	
    }	

	public static AudioClip FloatArrayToAudioClip(float[] buf, int freq, int channels, int lengthInSamples)
	{	
		AudioClip audioClip;
		// Builds a non-streamed clip of lengthInSamples frames at freq and copies buf in from
		// offset 0.
		audioClip = AudioClip.Create("AudioClip", lengthInSamples, channels, freq, false, false);
		audioClip.SetData(buf, 0);
		return audioClip;	
	}
	
	public static float[] ByteToFloat(byte[] inArray)
	{
		int bLength = inArray.Length;
		
	    // Empty input yields a single zero sample rather than an empty array.
	    if(bLength == 0)
		{
	    	return new float[1];
		}
		
		float[] floatArray = new float[bLength];
		
		for(int i = 0; i < bLength; i++)
		{
			// Reverses the packing: 0 gives -1, 127 gives 0 and 254 gives 1. Byte 255 would give
			// 128/127 and is clamped to 1.
			float d = inArray[i] - 127;
			floatArray[i] = Mathf.Clamp(d / 127.0f,-1.0f,1.0f);
		}
		return floatArray;	
	}
	
	public static dalvevikAudioController GetSceneAudioController()
	{
		GameObject sceneControllerGameObject = dalvevikSceneController.GetSceneControllerGameObject();
		// Returns null when there is no scene controller object, or when that object has no audio
		// controller. Otherwise the controller is built before it is returned.
		if(sceneControllerGameObject == null)
		{
			return null;	
		}
	 
		dalvevikAudioController audioController = sceneControllerGameObject.GetComponent<dalvevikAudioController>();
		if(audioController != null)
		{
			audioController.CheckInitialized();
		}
		return audioController;	
	}
}
