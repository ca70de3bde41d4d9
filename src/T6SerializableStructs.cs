/*
 * Serializable structs that Unity can show in the inspector: an animation clip with a delay,
 * sticky item spawn ranges, a volume for a sound group, and a localization key-value pair.
 */
using System;using System.Collections;using System.Collections.Generic;using UnityEngine;
[Serializable]public struct StartingAnimation{public AnimationClip Clip;public float Delay;}
[Serializable]public struct StickyItemSpawnData{public MinMaxRange Duration;public MinMaxRange Count;public StickyItem EffectClass;}
[Serializable]public struct T6AudioSettings{public T6SoundGroup Group;public float Volume;}
[Serializable]public struct T6LocalizationData{public string Key;public string Value;}
