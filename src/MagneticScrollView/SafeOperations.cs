/*
 * Static helpers that wrap Unity object creation, instantiation, destruction and AddComponent. New
 * objects are parented with SetParent(parent, false), so they keep their local position, rotation
 * and scale.
 */
namespace MagneticScrollView
{
  using UnityEngine;

  public static class SafeOperations
  {
    public static GameObject NewGameObject(string name)
    {
      // Passes an empty array, not null, so the components branch runs with no extra components.
      return NewGameObject(name, null, new System.Type[0]);
    }

    public static GameObject NewGameObject(string name, Transform parent)
    {
      // A null components array selects the plain new GameObject(name) constructor.
      return NewGameObject(name, parent, null);
    }

    public static GameObject NewGameObject(string name, params System.Type[] components)
    {
      return NewGameObject(name, null, components);
    }

    public static GameObject NewGameObject(string name, Transform parent, params System.Type[] components)
    {
      GameObject retVal;

      if (components != null)
      {
        retVal = new GameObject(name, components);
      }
      else
      {
        retVal = new GameObject(name);
      }

      // A null parent leaves the object at the scene root.
      retVal.transform.SetParent(parent, false);

      return retVal;
    }

    public static GameObject Instantiate(GameObject target)
    {
      GameObject retVal = GameObject.Instantiate(target);

      return retVal;
    }

    public static GameObject Instantiate(GameObject target, Transform parent)
    {
      // Calls this class's one-argument Instantiate and then parents the copy.
      GameObject retVal = Instantiate(target);

      retVal.transform.SetParent(parent, false);

      return retVal;
    }

    public static void Destroy(UnityEngine.Object obj)
    {
      UnityEngine.Object.Destroy(obj);
    }

    public static T SafeAddComponent<T>(this GameObject gameObject) where T : UnityEngine.Component
    {
      T retVal = gameObject.AddComponent<T>();
      return retVal;
    }
  }
}
