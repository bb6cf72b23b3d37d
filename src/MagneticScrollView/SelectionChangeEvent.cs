/*
 * UnityEvent with a GameObject argument, marked Serializable so listeners can be assigned in the
 * Inspector.
 */
namespace MagneticScrollView
{
  using System;
  using UnityEngine;
  using UnityEngine.Events;
  
  [Serializable]
  public class SelectionChangeEvent : UnityEvent<GameObject>
  {
    public SelectionChangeEvent()
    {
    }
  }
}
