/*
 * On click, runs JavaScript in the hosting web page to open a store page in a new tab.
 */
using UnityEngine;

public class GetAndroid : MonoBehaviour {

    public void OnClick()
    {
        Application.ExternalEval ("window.open('http://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_ID','_blank')");
    }

}
