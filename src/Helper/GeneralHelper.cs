namespace Assets.Scripts.Helper {
  /// <summary>
  /// Helpers that are not bound to Unity types.
  /// </summary>
  public static class GeneralHelper {
    public static void Swap<T>(ref T a, ref T b) {
      T temp = a;
      a = b;
      b = temp;
    }
  }
}
