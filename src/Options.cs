/*
 * Handles the options canvas: closing disables its Canvas, and the buttons start the no-ads
 * purchase or show achievements. Update checks every frame and makes the RemoveAds button
 * non-interactive once no-ads is owned.
 */
using UnityEngine;
using UnityEngine.UI;

public class Options : MonoBehaviour {

    private Button noAdsBtn;

	// Use this for initialization
	void Start () {
        noAdsBtn = GameObject.Find("RemoveAds").GetComponent<Button>();
	}
	
	// Update is called once per frame
	void Update () {
        if (GameManager.Instance.GetNoAds() && noAdsBtn.interactable){
            noAdsBtn.interactable = false;
        }
	}

    public void OnCloseClicked() {
        GetComponent<Canvas>().enabled = false;
    }

    public void OnNoAdsClicked()
    {
        Inapp.Instance.BuyNoAds();
    }

    public void OnAchievementsClicked()
    {
        Achievements.Instance.ShowAchievements();
    }
}
