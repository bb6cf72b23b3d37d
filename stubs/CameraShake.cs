// Stand-in for the Camera Shake asset (namespace Thinksquirrel.CShake): plain, not the vendor's code.
// Nothing is rendered, so a shake is only logged.
using System;
using System.Globalization;
using UnityEngine;

namespace Thinksquirrel.CShake
{
    public static class CameraShake
    {
        public enum ShakeType
        {
            CameraMatrix
        }

        public static void ShakeAll(ShakeType shakeType, int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount,
            float distance, float speed, float decay, float guiShakeModifier, bool multiplyByTimeScale = true, Action callback = null)
        {
            Debug.Log(string.Format(CultureInfo.InvariantCulture,
                "CameraShake: {0} x{1} amount ({2}, {3}, {4}) rotation ({5}, {6}, {7}) distance {8} speed {9} decay {10}",
                shakeType, numberOfShakes, shakeAmount.x, shakeAmount.y, shakeAmount.z,
                rotationAmount.x, rotationAmount.y, rotationAmount.z, distance, speed, decay));
            if (callback != null)
            {
                callback();
            }
        }
    }
}
