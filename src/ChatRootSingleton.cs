using UnityEngine;

/// <summary>
/// Keeps the first chat root alive across scene loads and destroys any later copy.
/// </summary>
public class ChatRootSingleton : MonoBehaviour {

	static ChatRootSingleton mInstance = null;

	void Awake(){
		if(mInstance==null){
			mInstance=this;
			DontDestroyOnLoad(this.gameObject);
		}else{
			if(mInstance!=this){
				GameObject.Destroy(this.gameObject);
			}
		}

	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
