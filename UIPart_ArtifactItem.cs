/*
 * Shows an artifact the player holds, with the object for its rarity and a downward hover detail.
 * It replays its animation whenever that artifact's OnEffect fires. UpdateView moves the
 * subscription from the previous artifact to the new one, and OnDestroy removes the last one.
 */
using System.Collections.Generic;
using GameModules.DtAnim;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_ArtifactItem : MonoBehaviour {

    public Image icon;

    public List<SerializableKeyValue<Config_Rarity, GameObject>> raritySettings;

    public UIPart_EventTrigger eventTrigger;

    public DtAnimWrapper animWrapper;

    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    public Artifact Artifact { get; set; }

    private void Awake() {
        animWrapper = GetComponent<DtAnimWrapper>();
    }

    private void OnDestroy() {
        if (Artifact != null) {
            Artifact.OnEffect -= Shake;
        }
    }


    public void UpdateView(Artifact _artifact) {
        // Unsubscribing first keeps a rebound item from also shaking for the artifact it showed
        // before.
        if (Artifact != null) {
            Artifact.OnEffect -= Shake;
        }

        Artifact = _artifact;
        Artifact.OnEffect += Shake;


        icon.sprite = _artifact.config.icon;
        foreach (var kv in raritySettings) {
            // Every entry is toggled, so only the object keyed to this artifact's rarity stays
            // active.
            kv.value.SetActive(kv.key == _artifact.config.raity);
        }

        EventTrigger.SetDetail(() => _artifact.config.GetMainDetail(), () => _artifact.config.GetSecDetails(), DetailDirection.Down);
    }

    public void Shake() {
        animWrapper.Replay();
    }
}
