/*
 * Binds a UI Toggle to the saved mute setting. The toggle reads on when sound is enabled, and each
 * toggle stores the new mute value and mutes or unmutes Sounds to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class MuteBtn : MonoBehaviour {

	// Use this for initialization
	void Start () {
        bool mute = GameManager.Instance.GetMute();
        gameObject.GetComponent<Toggle>().isOn = !mute;
        
	}
	
	public void OnToggle() {
        bool mute = !gameObject.GetComponent<Toggle>().isOn;
        GameManager.Instance.SaveMute(mute);   

        if(mute){
            Sounds.Instance.Mute();
        }else{
            Sounds.Instance.UnMute();
        }
	}
}
