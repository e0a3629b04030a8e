/*
 * Shows an error text beside a tracked TUIO marker. UpdateObject stores the marker and places this
 * object where MarkerManager maps it. OnGUI then draws ErrorText at that spot, only in debug mode
 * or with alwaysShowDebugInfo set. Awake caches the managers that both rely on.
 */
using Assets.Scripts.General;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Input {
  public class MarkerErrorObject : MonoBehaviourBase {

    [SerializeField] private Vector2 offset;
    [SerializeField] private Vector2 anchor;

    [SerializeField] private bool alwaysShowDebugInfo;

    private MarkerManager markerManager;
    private Settings settings;

    private TuioObject tuioObject;

    public long SessionId {
      get { return tuioObject.getSessionID(); }
    }

    public string ErrorText { get; set; }

    public MarkerErrorObject() {
    }

    private void Awake() {
      markerManager = MarkerManager.Instance;
      settings = Settings.Instance;
    }

    public void UpdateObject(TuioObject tuioObject) {
      this.tuioObject = tuioObject;
      transform.position = markerManager.GetObjectWorldPosition(tuioObject);
      transform.rotation = markerManager.GetObjectRotation(tuioObject);
    }

    void OnGUI() {
      if (!settings.Debug && !alwaysShowDebugInfo) {
        return;
      }

      Camera mainCamera = Camera.main;
      // Casting to Vector2 drops z, so the offset is added in world units at z 0.
      Vector3 position = mainCamera.WorldToScreenPoint((Vector2)transform.position + offset);
      // Screen y grows upward but GUI y grows downward, hence the flip.
      position.y = Screen.height - position.y;

      UnityHelper.SetFont(VisualSettings.Instance.FontDefault, markerManager.DebugTextFontSize);
      UnityHelper.ShowText(ErrorText, position, anchor, markerManager.DebugTextColor, TextAlignment.Center, false, true);
    }
  }
}
