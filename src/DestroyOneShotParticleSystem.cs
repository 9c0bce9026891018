using System.Collections.Generic;
using UnityEngine;


//As long as there is at least one particle system, each frame check whether the particle system has
//finished. If all had finished, destroy the whole hierarchy.
public class DestroyOneShotParticleSystem : MonoBehaviour
{
    List<ParticleSystem> ps;

    /// <summary>
    /// Children are gathered once, so particle systems added later are never checked.
    /// </summary>
    public void Start() {
        ps = new List<ParticleSystem>();
        GetComponentsInChildren(ps);
    }

    public void Update() {
        // With no particle systems the list is empty and the object is destroyed on the first
        // frame.
        if (!ps.Exists(x => x.IsAlive())) {
            Destroy(this.gameObject);
        }
    }
}
