/*
 * Shakes the camera's transform with a DOTween sequence built from whichever registered shake
 * config has the highest weight. RegisterShake and CancelShake change the keyed config set and
 * raise IsCameraShake. Update reads that flag at most once per frame and calls TryShake, which
 * kills any running sequence and builds a new one. Awake stores the starting local position, and
 * every reset returns the camera there.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public Vector3 originCameraLocalPos;
    public bool IsCameraShake { get; set; }
    public Dictionary<string, Config_CameraShake> ShakeConfigs { get; } = new Dictionary<string, Config_CameraShake>();

    public Sequence sequence;

    private void Awake()
    {
        originCameraLocalPos = transform.localPosition;
    }
    private void Update()
    {
        if (IsCameraShake)
        {
            IsCameraShake = false;
            TryShake();
        }
    }

    public void RegisterShake(string _key, Config_CameraShake _config)
    {
        // A key that is already registered is ignored and does not restart the shake.
        if (!ShakeConfigs.ContainsKey(_key))
        {
            ShakeConfigs.Add(_key, _config);
            IsCameraShake = true;
        }
    }

    public void CancelShake(string _key)
    {
        if (ShakeConfigs.ContainsKey(_key))
        {
            ShakeConfigs.Remove(_key);
            IsCameraShake = true;
        }
    }
    private string GetMaxWeightConfig()
    {  
        int maxValue = int.MinValue;
        string maxWeightKey = null;
        foreach (KeyValuePair<string, Config_CameraShake> c in ShakeConfigs)
        {
            // Because of >=, ties go to the matching entry that is enumerated last; with weights
            // 2, 5 and 5 the second 5 is chosen. An empty set returns null.
            if (c.Value.weight >= maxValue)
            {
                maxWeightKey = c.Key;
                maxValue = c.Value.weight;
            }
        }
        return maxWeightKey;
    }
    private void TryShake()
    {
        if(sequence!=null)
        {
            // OnKill replaces the old kill callback with ResetPos alone, so killing a shake early
            // restores the position but does not cancel its key.
            sequence.OnKill(ResetPos);
            sequence.Kill();
            sequence = null;
        }
        // A fresh sequence is created even when no config is left, so with an empty set the field
        // holds an empty sequence.
        sequence = DOTween.Sequence();
        string key=GetMaxWeightConfig();
        if (key == null)
            return;
        if (!ShakeConfigs.ContainsKey(key))
            return;
        Config_CameraShake config = ShakeConfigs[key];
        foreach (ShakeSettings s in config.shakeSettings)
        {
            Vector3 direction = Vector3.zero;
            switch (s.shakeDirection)
            {
                case CameraShakeDirection.Horizontal:
                    direction = Vector3.right * s.strength;
                    break;
                case CameraShakeDirection.Vertical:
                    direction = Vector3.up * s.strength;
                    break;
                case CameraShakeDirection.Both:
                    // Both shakes along all three axes, z included, at the same strength.
                    direction = Vector3.one * s.strength;
                    break;
            }
            sequence.Append(transform.DOShakePosition(s.duraction
                , direction
                , s.vibrato
                , s.randomness
                , s.snapping
                , s.fadeOut, s.shakeRandomnessMode).SetEase(Ease.Linear));
        }
        // -1 means loop forever, so a looping config runs until it is cancelled or replaced by a
        // new TryShake.
        if (config.isLoop)
            sequence.SetLoops(-1);
        // With Manual update the sequence only advances when DOTween.ManualUpdate is called;
        // nothing in this class calls it.
        sequence.SetUpdate(UpdateType.Manual);
        sequence.Play();
        // When a non-looping shake finishes, it removes its own key, which raises the flag again
        // so the next frame switches to the next-highest remaining config.
        sequence.OnKill(() =>
        {
            ResetPos();
            if(!config.isLoop)
                CancelShake(key);

        });

    }

    public void ResetPos()
    {
        transform.localPosition = originCameraLocalPos;
    }
}
