/*
 * Empty component: it declares no fields and runs no code.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundManager : MonoBehaviour
{
}
