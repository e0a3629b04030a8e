/*
 * Gives every derived behaviour static shortcuts for spawning prefabs, each handing its arguments
 * unchanged to the matching UnityHelper method.
 */
using Assets.Scripts.Helper;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.HelperBehaviours {
  /// <summary>
  /// Enriches monobehaviour with functionality.
  /// </summary>
  public class MonoBehaviourBase : MonoBehaviour {
    /// <summary>
    /// An omitted rotation is default(Quaternion), which is all zeros rather than
    /// Quaternion.identity, and is passed on as is.
    /// </summary>
    public static GameObject InstantiatePrefabGameObject(GameObject prefab, Vector3 position, Quaternion rotation = default(Quaternion)) {
      return UnityHelper.InstantiatePrefabGameObject(prefab, position, rotation);
    }

    public static T InstantiatePrefab<T>(T prefab) where T : Component {
      return UnityHelper.InstantiatePrefab(prefab);
    }

    public static T InstantiatePrefab<T>(T prefab, Vector3 position, Quaternion rotation = default(Quaternion)) where T : Component {
      return UnityHelper.InstantiatePrefab(prefab, position, rotation);
    }
  }
}
