using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Helper {
  /// <summary>
  /// Collection of LINQ extensions.
  /// Generated value: The value calculated by converting an enumeration value by a fiven conversion method.
  /// </summary>
	public static class LINQExtensions {

    /// <summary>
    /// Selects the first object of the input list, so the result is true in the comparison with a given object for all other elements of the input list.
    /// </summary>
    /// <returns>First enumeration with a generated value that is first in the generated value list.</returns>
    /// <param name="list">List of objects to search in.</param>
    /// <param name="valueConverter">Function to generate the value from the object.</param>
    /// <param name="valueComparer">Comparer of the object values.</param>
    /// <param name="predicateValue">If set, return only enumerations whose generated value fulfils this predicate.</param>
    /// <typeparam name="T">List object type.</typeparam>
    /// <typeparam name="U">Generated value type.</typeparam>
    public static T FirstByGeneratedValue<T, U>(this IEnumerable<T> list, Func<T, U> valueConverter, Comparison<U> valueComparer, Predicate<U> predicateValue = null) {
      // The flag makes the first element that passes the predicate the starting candidate,
      // whatever default(U) would compare as. An empty list, or one where nothing passes, returns
      // default(T).
      bool first = true;
      T firstEnumeration = default(T);
      U firstGeneratedValue = default(U);

      foreach (T currentEnumeration in list) {
        U currentGeneratedValue = valueConverter(currentEnumeration);
        if ((null != predicateValue) && !predicateValue(currentGeneratedValue)) {
          continue;
        }
        // The comparison is strict, so on a tie the earliest element in the input is kept.
        if (first || (valueComparer(currentGeneratedValue, firstGeneratedValue) < 0)) {
          first = false;
          firstEnumeration = currentEnumeration;
          firstGeneratedValue = currentGeneratedValue;
        }
      }

      return firstEnumeration;
    }

    /// <summary>
    /// Selects the object of the input list which is closest to a given point.
    /// </summary>
    /// <returns>Object which is closest to reference point, null if the list is empty.</returns>
    public static T Nearest<T>(this IEnumerable<T> list, Vector3 referencePoint, Predicate<float> predicateValue = null) where T : Component {
      // The predicate filters on the distance itself. The result is null when the list is empty or
      // no distance passes.
      return list.FirstByGeneratedValue((T component) => Vector3.Distance(component.transform.position, referencePoint), (fA, fB) => fA.CompareTo(fB), predicateValue);
    }

    /// <summary>
    /// Selects a set of elements of an input list, so that all of them have the same generated value which is lower or equal to the value of another elements.
    /// </summary>
    /// <param name="list">List of objects to searhc in.</param>
    /// <param name="valueConverter">Function to generate the value from the object.</param>
    /// <param name="valueComparer">Comparer of the object values.</param>
    /// <param name="predicateValue">If set, return only enumerations whose generated value fulfils this predicate.</param>
    /// <typeparam name="T">List object type.</typeparam>
    /// <typeparam name="U">Generated value type.</typeparam>
    /// <returns>First set of elements with a generated value that is first in the generated value list.</returns>
    public static IEnumerable<T> FirstElementsByGeneratedValue<T, U>(this IEnumerable<T> list, Func<T, U> valueConverter, Comparison<U> valueComparer, Predicate<U> predicateValue = null) {
      List<T> resultList = new List<T>();

      bool first = true;
      U firstGeneratedValue = default(U);

      foreach (T currentEnumeration in list) {
        U currentGeneratedValue = valueConverter(currentEnumeration);
        if ((null != predicateValue) && !predicateValue(currentGeneratedValue)) {
          continue;
        }

        // The first element that passes always starts the set. After that, a lower value clears
        // the set and restarts it, and an equal value is appended, so ties keep their input order.
        int compareResult = first ? -1 : valueComparer(currentGeneratedValue, firstGeneratedValue);
        first = false;
        if (compareResult < 0) {
          resultList.Clear();
          firstGeneratedValue = currentGeneratedValue;
        }
        if (compareResult <= 0) {
          resultList.Add(currentEnumeration);
        }
      }

      return resultList;
    }

    /// <summary>
    /// Returns a set of elements of an input list with the highest values.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="valueConverter"></param>
    /// <param name="predicateValue">If set, return only enumerations whose generated value fulfils this predicate.</param>
    /// <typeparam name="T">List object type.</typeparam>
    /// <returns></returns>
    public static IEnumerable<T> HighestElements<T>(this IEnumerable<T> list, Func<T, float> valueConverter, Predicate<float> predicateValue = null) {
      // Negating the comparison makes the highest value count as "first". Example: values 3, 5, 5
      // return both elements valued 5.
      return list.FirstElementsByGeneratedValue(valueConverter, (a, b) => -a.CompareTo(b), predicateValue);
    }

    /// <summary>
    /// Returns a random element of the list.
    /// </summary>
    /// <typeparam name="T">List element type.</typeparam>
    public static T RandomElement<T>(this List<T> list) {
      // The integer Random.Range excludes its maximum, so the index lies in [0, Count - 1]. An
      // empty list yields index 0, and indexing it throws.
      int nIndex = Random.Range(0, list.Count);
      return list[nIndex];
    }

    /// <summary>
    /// Returns a random element of the list, weighted with values of a weighting function.
    /// </summary>
    /// <typeparam name="T">List element type.</typeparam>
    /// <param name="weightFunction">Mapper function, mapping an element to a weigth value, given as float. The greater the value, the higher the probability, that object is the result of this function.</param>
    public static T RandomElementWeighted<T>(this IEnumerable<T> list, Func<T, float> weightFunction) {
      // The sequence is materialised once so the sum and the loop see the same elements.
      // weightFunction is called twice per element and must return the same value both times.
      T[] arrayEnumerable = list as T[] ?? list.ToArray();

      float fTotalWeigth = arrayEnumerable.Sum(weightFunction);
      // Example: weights 1 and 3 give a total of 4. A roll of 2.5 leaves 1.5 after the first
      // element and -1.5 after the second, so the second is returned. The float Range includes its
      // maximum, so a roll equal to the total reaches the fallback.
      float fRandom = Random.Range(0.0f, fTotalWeigth);

      foreach (T element in arrayEnumerable) {
        fRandom -= weightFunction(element);
        if (fRandom < 0.0f) {
          return element;
        }
      }

      // last resort: return first element in list
      return arrayEnumerable.FirstOrDefault();
    }

    /// <summary>
    /// Shuffles all elements in the given list.
    /// </summary>
    /// <param name="list">List of object to shuffle.</param>
    /// <typeparam name="T">Type of objects in the list.</typeparam>
    public static void Shuffle<T>(this List<T> list) {
      int nAmountItems = list.Count;

      for (int nLoop = 0; nLoop < nAmountItems; nLoop++) {
        // Every position is swapped once with a random index anywhere in the list. Empty and
        // single-item lists are left as they are.
        int nRandom = Random.Range(0, nAmountItems);

        T temporary = list[nLoop];
        list[nLoop] = list[nRandom];
        list[nRandom] = temporary;
      }
    }
	}
}
