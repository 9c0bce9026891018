/*
 * A MonoBehaviour whose Start, Update and OnLandEnded methods all have empty bodies.
 */
using UnityEngine;

public class DuckAnimation : MonoBehaviour {
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void OnLandEnded() {
    }
}
