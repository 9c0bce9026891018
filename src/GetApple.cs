/*
 * On click, opens the app's store page in a new tab through the hosting web page.
 */
using UnityEngine;

public class GetApple : MonoBehaviour {

    public void OnClick()
    {
        Application.ExternalEval ("window.open('http://itunes.apple.com/app/idYOUR_IOS_APP_ID','_blank')");
    }
}
