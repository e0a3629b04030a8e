using UnityEngine;

namespace Assets.Scripts.HelperBehaviours {
  /// <summary>
  /// A singleton that survives scene loads. The first instance stays; the copies that later loads
  /// of its scene bring along destroy themselves.
  /// </summary>
  public class PersistentSingletonMonoBehaviour<T> : SingletonMonoBehaviour<T> where T : PersistentSingletonMonoBehaviour<T> {
    private void Awake() {
      if (Instance != this) {
        Destroy(gameObject);
        return;
      }
      DontDestroyOnLoad(gameObject);
      OnFirstLoad();
    }

    /// <summary>
    /// Runs once, in the Awake of the instance that stays.
    /// </summary>
    protected virtual void OnFirstLoad() {
    }
  }
}
