/*
 * Closable panel with an optional callback that runs once. OnClose calls and then clears the
 * callback before deactivating the panel, and pressing Escape takes the same path.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class PlugPanel : MonoBehaviour {
    private PlugCallback callback;

    public void SetCloseCallback(PlugCallback callback) {
        this.callback = callback; 
    }

    public void OnClose() {
        if(this.callback != null) {
            callback();
        }

        this.callback = null;

		this.gameObject.SetActive (false);
    }

	void Update () {
        if(Input.GetKeyDown(KeyCode.Escape)) {
            OnClose();
        }
	}

}
