// Stand-in for the DoozyUI asset (namespace DoozyUI): plain, not the vendor's code.
// A UIElement names a panel by (name, category); UIManager shows or hides a panel by
// activating or deactivating the GameObject of every UIElement with that name and category.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DoozyUI
{
    public class UIElement : MonoBehaviour
    {
        public string elementName = string.Empty;
        public string elementCategory = string.Empty;

        // Every instance made (scene objects and clones alike), so inactive elements are found too.
        internal static readonly List<UIElement> all = new List<UIElement>();

        public UIElement()
        {
            all.Add(this);
        }
    }

    public static class UIManager
    {
        public static void ShowUiElement(string elementName, string elementCategory)
        {
            Debug.Log("UIManager: show " + elementName + " (" + elementCategory + ")");
            SetActive(elementName, elementCategory, true);
        }

        public static void HideUiElement(string elementName, string elementCategory)
        {
            Debug.Log("UIManager: hide " + elementName + " (" + elementCategory + ")");
            SetActive(elementName, elementCategory, false);
        }

        private static void SetActive(string elementName, string elementCategory, bool active)
        {
            // Destroyed elements compare equal to null: drop them.
            UIElement.all.RemoveAll(e => e == null);
            // Only elements in the scene (or kept across loads), not those inside prefabs.
            HashSet<GameObject> roots = new HashSet<GameObject>(EngineHost.Roots);
            // A copy: activating a panel may run OnEnable code that makes new elements.
            foreach (UIElement element in UIElement.all.ToArray())
            {
                if (element != null && element.elementName == elementName && element.elementCategory == elementCategory
                    && roots.Contains(RootOf(element.transform)))
                {
                    element.gameObject.SetActive(active);
                }
            }
        }

        private static GameObject RootOf(Transform t)
        {
            while (t.parent != null)
            {
                t = t.parent;
            }
            return t.gameObject;
        }
    }

    public class UIButton : MonoBehaviour
    {
        public UnityEvent OnClick = new UnityEvent();
    }
}
