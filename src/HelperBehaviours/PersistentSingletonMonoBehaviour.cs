using UnityEngine;

namespace Assets.Scripts.HelperBehaviours {
  /// <summary>
  /// A singleton that survives scene loads. The first instance stays; the copies that later loads
  /// of its scene bring along destroy themselves.
  /// </summary>
  public class PersistentSingletonMonoBehaviour<T> : MonoBehaviourBase where T : PersistentSingletonMonoBehaviour<T> {
    private static T instance;

    public static T Instance {
      get {
        if (instance == null) {
          instance = FindObjectOfType<T>();
        }
        return instance;
      }
    }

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
