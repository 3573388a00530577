/*
 * Shows one feature's icon and replays a shake animation whenever that feature raises OnEffect.
 * Setup moves the event subscription from any previous feature to the new one, and Release drops
 * it so a reused part stops reacting.
 */
using GameModules.DtAnim;
using UnityEngine;
using UnityEngine.UI;

public class PanelPart_Feature : MonoBehaviour
{
    public Image iconImage;
    public DtAnimWrapper dtAnim;

    public Feature Feature { get; set; }

    private void Awake()
    {
        this.dtAnim = base.GetComponent<DtAnimWrapper>();
    }

    public void Setup(Feature _feature)
    {
        if (this.Feature != null)
        {
            this.Feature.OnEffect -= Shake;
        }

        this.Feature = _feature;
        this.Feature.OnEffect += Shake;

        this.iconImage.sprite = _feature.config.icon;
    }

    public void Release()
    {
        if (this.Feature != null)
        {
            this.Feature.OnEffect -= Shake;
        }

        this.Feature = null;
    }

    public void Shake()
    {
        this.dtAnim.Replay();
    }
}
