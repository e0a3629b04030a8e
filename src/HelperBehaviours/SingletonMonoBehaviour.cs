using UnityEngine;

namespace Assets.Scripts.HelperBehaviours {
  /// <summary>
  /// Gives a behaviour of which a scene holds one instance a static access to it.
  /// </summary>
  public class SingletonMonoBehaviour<T> : MonoBehaviourBase where T : SingletonMonoBehaviour<T> {
    private static T instance;

    /// <summary>
    /// Looked up on first use and again after the instance was destroyed with its scene, since it
    /// is read from other objects' Awake and from constructors, before its own Awake may have run.
    /// </summary>
    public static T Instance {
      get {
        if (instance == null) {
          instance = FindObjectOfType<T>();
        }
        return instance;
      }
    }
  }
}
