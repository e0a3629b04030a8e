using System;
using UnityEngine;

namespace Assets.Scripts.HelperBehaviours {
  /// <summary>
  /// Passes the trigger messages of its own collider on as events, so that another object can
  /// use this one as a feeler.
  /// </summary>
  public class TriggerContainer2D : MonoBehaviourBase {
    public event Action<TriggerContainer2D, Collider2D> EventTriggerEnter;
    public event Action<TriggerContainer2D, Collider2D> EventTriggerExit;

    private void OnTriggerEnter2D(Collider2D other) {
      if (EventTriggerEnter != null) {
        EventTriggerEnter(this, other);
      }
    }

    private void OnTriggerExit2D(Collider2D other) {
      if (EventTriggerExit != null) {
        EventTriggerExit(this, other);
      }
    }
  }
}
