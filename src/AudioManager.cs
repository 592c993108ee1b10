/*
 * Keeps one persistent audio component that plays music through its own AudioSource and one-shot
 * effects through an AudioSource on the scene's AudioListener. The fx and music switches are
 * stored in PlayerPrefs. Muting effects sets the global listener volume to zero, which the music
 * ignores. Extra copies destroy themselves in Awake.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
	
	private static AudioManager _instance;
	
	public static AudioManager instance {
		get {
			return _instance;
		}
	}
	
	/// <summary>
	/// Effects volume cached from the "Sound" preference, static so it is shared by every instance
	/// and read only on first use.
	/// </summary>
	private static float mGlobalVolume = 1f;
	private static bool mLoaded = false;
	
	private AudioListener mListener;
	
	private AudioSource music;
	public AudioSource Music {
		get { return music; }
	}
	
	private float soundVolume {
			get {
				if(!mLoaded)
				{
					mLoaded = true;
					mGlobalVolume = PlayerPrefs.GetFloat("Sound", 1f);
				}
				return mGlobalVolume;
			}
			set {
				if (mGlobalVolume != value)
				{
					mLoaded = true;
					mGlobalVolume = value;
					PlayerPrefs.SetFloat("Sound", value);
				}
			}
	}
	
	public bool FxOn {
		get { return PlayerPrefs.GetInt("fx", 1) == 1; }
		set {
			PlayerPrefs.SetInt("fx", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
	public bool MusicOn {
		get { return PlayerPrefs.GetInt("music", 1) == 1; }
		set {
			PlayerPrefs.SetInt("music", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
	
	void Awake() {
		// A second copy destroys itself, so the first one to wake stays the instance.
		if(_instance != null && _instance != this) {
			Destroy (gameObject);
			return;
		}
		_instance = this;
		
		DontDestroyOnLoad (gameObject);
		music = gameObject.GetComponent<AudioSource>();
		// Lets the music keep playing when UpdateFx silences effects through AudioListener.volume.
		if(null != music) music.ignoreListenerVolume = true;
		
		// To initialize sound settings.
		UpdateFx(!FxOn);
		// Passing the negated stored flag writes it back unchanged while applying it, so the
		// listener volume and music playback follow the saved choices.
		UpdateMusic(!MusicOn);
	}
	
	public void UpdateFx(bool silence) {
		FxOn = !silence;
		AudioListener.volume = silence ? 0 : 1;
	}

	public void UpdateMusic(bool silence) {
		MusicOn = !silence;
		
		if(null != music) {
			if(silence) {
				music.Pause();
			} else if(!music.isPlaying) {
				music.Play();
			}
		}
	}
	
	public void SetMusic(AudioClip clip, float volume = 1, float pitch = 1) {
		if(null != music && clip != music.clip) {
			if (music.isPlaying){
				music.Pause();
			}
			music.clip = clip;
			music.volume = volume;
			music.pitch = pitch;
			
			UpdateMusic(! MusicOn);
		}
	}
	
	public AudioSource PlaySound (AudioClip clip, float volume = 1, float pitch = 1, bool alone = false)
	{
		// Clamps the listener volume into 0..1 before scaling. For example, volume 1 with a stored
		// sound volume of 0.5 and listener volume 1 plays at 0.5, while effects off (listener
		// volume 0) gives 0 and nothing plays.
		AudioListener.volume = AudioListener.volume < 0f ? 0f : AudioListener.volume > 1f ? 1f : AudioListener.volume;
		volume *= soundVolume * AudioListener.volume;
		if (clip != null && volume > 0.01f)
		{
			if (mListener == null)
			{
				mListener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
				
				if (mListener == null)
				{
					Camera cam = Camera.main;
					if (cam == null) cam = FindObjectOfType(typeof(Camera)) as Camera;
					if (cam != null) mListener = cam.gameObject.AddComponent<AudioListener>();
				}
			}
			
			if (mListener != null)
			{
				AudioSource source = mListener.audio;
				if (source == null) source = mListener.gameObject.AddComponent<AudioSource>();
				
				if (alone) {
					source.Stop();
				}
				source.pitch = pitch;
				source.PlayOneShot(clip, volume);
				return source;
			}
		}
		return null;
	}
}
