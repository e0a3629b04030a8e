using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Helper {
  /// <summary>
  /// Helpers and extensions for Unity types: instantiation, GUI text, colours, angles, rects,
  /// transforms and particle systems.
  /// </summary>
  public static class UnityHelper {
    #region instantiation

    public static GameObject InstantiatePrefabGameObject(GameObject prefab, Vector3 position, Quaternion rotation) {
      return (GameObject)Object.Instantiate(prefab, position, rotation);
    }

    public static T InstantiatePrefab<T>(T prefab) where T : Component {
      return (T)Object.Instantiate(prefab);
    }

    public static T InstantiatePrefab<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component {
      return (T)Object.Instantiate(prefab, position, rotation);
    }

    #endregion
    #region GUI text

    /// <summary>
    /// Anchors give the point of the text's box that is put at the position, as fractions of its
    /// width and height; GUI coordinates point down.
    /// </summary>
    public static readonly Vector2 AnchorUpperLeft = new Vector2(0, 0);
    public static readonly Vector2 AnchorUpperCenter = new Vector2(0.5f, 0);
    public static readonly Vector2 AnchorCenterLeft = new Vector2(0, 0.5f);
    public static readonly Vector2 AnchorCenter = new Vector2(0.5f, 0.5f);
    public static readonly Vector2 AnchorCenterRight = new Vector2(1, 0.5f);
    public static readonly Vector2 AnchorLowerCenter = new Vector2(0.5f, 1);
    public static readonly Vector2 AnchorLowerRight = new Vector2(1, 1);

    private static readonly GUIStyle textStyle = new GUIStyle();

    /// <summary>
    /// Sets the font for the following texts; the size is a fraction of the screen height.
    /// </summary>
    public static void SetFont(this Font font, float size) {
      textStyle.font = font;
      textStyle.fontSize = Mathf.RoundToInt(size * Screen.height);
    }

    /// <summary>
    /// Draws a text with the last font set, its anchor put at the GUI position, and returns the
    /// rect it takes. A shadow is drawn one pixel in every direction around it, a drop shadow below
    /// and to the right of it.
    /// </summary>
    public static Rect ShowText(string text, Vector2 guiPosition, Vector2 anchor, Color color = default(Color),
        TextAlignment alignment = TextAlignment.Left, bool dropShadow = false, bool shadow = false) {
      if (color == default(Color)) {
        color = Color.white;
      }
      Vector2 size = textStyle.CalcSize(new GUIContent(text));
      Rect rect = new Rect(guiPosition.x - anchor.x * size.x, guiPosition.y - anchor.y * size.y, size.x, size.y);
      textStyle.alignment = alignment == TextAlignment.Left ? TextAnchor.UpperLeft
          : alignment == TextAlignment.Center ? TextAnchor.UpperCenter : TextAnchor.UpperRight;

      List<Vector2> shadowOffsets = new List<Vector2>();
      if (dropShadow) {
        shadowOffsets.Add(new Vector2(2, 2));
      }
      if (shadow) {
        shadowOffsets.AddRange(new[] { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1), new Vector2(0, 1) });
      }
      GUI.color = Color.black.ChangeAlpha(color.a);
      foreach (Vector2 offset in shadowOffsets) {
        GUI.Label(new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height), text, textStyle);
      }
      GUI.color = color;
      GUI.Label(rect, text, textStyle);
      return rect;
    }

    #endregion
    #region colours, angles and rects

    public static Color ChangeAlpha(this Color color, float alpha) {
      color.a = alpha;
      return color;
    }

    /// <summary>
    /// The direction's angle from the x axis, counterclockwise, in degrees.
    /// </summary>
    public static float GetAngleDeg(this Vector2 direction) {
      return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    public static int RandomSign {
      get { return Random.value < 0.5f ? -1 : 1; }
    }

    /// <summary>
    /// A positive border shrinks the rect on every side, a negative one grows it.
    /// </summary>
    public static bool Contains(this Rect rect, Vector2 point, float border) {
      return point.x >= rect.xMin + border && point.x <= rect.xMax - border
          && point.y >= rect.yMin + border && point.y <= rect.yMax - border;
    }

    public static Vector2 GetClosestPoint(Rect rect, Vector2 point) {
      return new Vector2(Mathf.Clamp(point.x, rect.xMin, rect.xMax), Mathf.Clamp(point.y, rect.yMin, rect.yMax));
    }

    /// <summary>
    /// Clamps x and y into the rect shrunk by the border; z is kept.
    /// </summary>
    public static Vector3 Clamp3(this Rect rect, Vector3 point, float border) {
      return new Vector3(Mathf.Clamp(point.x, rect.xMin + border, rect.xMax - border),
          Mathf.Clamp(point.y, rect.yMin + border, rect.yMax - border), point.z);
    }

    /// <summary>
    /// The distance from the position to the border ahead in the direction, in border widths.
    /// </summary>
    public static float GetBorderProximity(this Rect rect, float borderWidth, Vector2 position, Vector2 direction) {
      float distance = float.PositiveInfinity;
      if (direction.x != 0) {
        distance = Mathf.Min(distance, ((direction.x > 0 ? rect.xMax : rect.xMin) - position.x) / direction.x);
      }
      if (direction.y != 0) {
        distance = Mathf.Min(distance, ((direction.y > 0 ? rect.yMax : rect.yMin) - position.y) / direction.y);
      }
      return float.IsInfinity(distance) ? rect.GetBorderProximity(borderWidth, position) : distance * direction.magnitude / borderWidth;
    }

    /// <summary>
    /// The distance from the position to the nearest border, in border widths.
    /// </summary>
    public static float GetBorderProximity(this Rect rect, float borderWidth, Vector2 position) {
      float distance = Mathf.Min(Mathf.Min(position.x - rect.xMin, rect.xMax - position.x),
          Mathf.Min(position.y - rect.yMin, rect.yMax - position.y));
      return distance / borderWidth;
    }

    #endregion
    #region transforms and game objects

    /// <summary>
    /// Axes that are not given keep their value.
    /// </summary>
    public static void SetLocalScale(this Transform transform, float? x = null, float? y = null, float? z = null) {
      Vector3 scale = transform.localScale;
      transform.localScale = new Vector3(x ?? scale.x, y ?? scale.y, z ?? scale.z);
    }

    public static void SetLocalPosition(this Transform transform, float? x = null, float? y = null, float? z = null) {
      Vector3 position = transform.localPosition;
      transform.localPosition = new Vector3(x ?? position.x, y ?? position.y, z ?? position.z);
    }

    public static void AssignLayerToHierarchy(GameObject gameObject, int layer) {
      foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true)) {
        t.gameObject.layer = layer;
      }
    }

    public static string GetNameWithoutClone(this string name) {
      return name.Replace("(Clone)", string.Empty);
    }

    public static void StripCloneFromName(GameObject gameObject) {
      gameObject.name = gameObject.name.GetNameWithoutClone();
    }

    public static string ToOneLineString<T>(this IEnumerable<T> items, string separator = ", ", string quote = "") {
      return string.Join(separator, items.Select(item => quote + item + quote).ToArray());
    }

    #endregion
    #region particle systems

    /// <summary>
    /// Plays a copy of the prefab at the position; the copy destroys itself when it is done.
    /// </summary>
    public static ParticleSystem SpawnParticleSystem(ParticleSystem prefab, Vector3 position) {
      if (prefab == null) {
        return null;
      }
      ParticleSystem particleSystem = InstantiatePrefab(prefab, position, Quaternion.identity);
      if (particleSystem.GetComponent<ParticleSystemOneShot>() == null) {
        particleSystem.gameObject.AddComponent<ParticleSystemOneShot>();
      }
      particleSystem.Play();
      return particleSystem;
    }

    public static void PlayParticleSystem(ParticleSystem particleSystem) {
      if (particleSystem != null) {
        particleSystem.Play();
      }
    }

    /// <summary>
    /// Moves the system and plays it again there.
    /// </summary>
    public static void PlayParticleSystem(ParticleSystem particleSystem, Vector3 position) {
      if (particleSystem != null) {
        particleSystem.transform.position = position;
        particleSystem.Play();
      }
    }

    #endregion
  }
}
