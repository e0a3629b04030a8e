using UnityEngine;

namespace Assets.Scripts.HelperBehaviours {
  /// <summary>
  /// Destroys Particle system when emitting is done.
  /// </summary>
  public class ParticleSystemOneShot : MonoBehaviour {
    void Update() {
      // IsAlive also checks child systems by default. The whole GameObject is destroyed once no
      // particles remain.
      if (particleSystem.IsAlive()) {
        return;
      }

      Destroy(gameObject);
    }
  }
}
