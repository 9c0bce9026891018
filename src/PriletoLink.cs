/*
 * Click handler that opens a fixed web address in the system browser through Application.OpenURL.
 */
using UnityEngine;

public class PriletoLink : MonoBehaviour
{
    public void OnClick()
    {
        Application.OpenURL("http://www.studio.example/");
    }

}
