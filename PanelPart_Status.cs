/*
 * Shows one buff's icon and replays the effect animation whenever the buff raises OnEffect. Setup
 * rebinds only when given a different buff, so repeated calls with the same buff never add a
 * second subscription; Release unsubscribes and clears it.
 */
using GameModules.DtAnim;
using UnityEngine;
using UnityEngine.UI;

public class PanelPart_Status : MonoBehaviour
{
    public Image iconImage;
    public DtAnimWrapper effectDtAnim;
    public DtAnimWrapper fadeDtAnim;

    public Buff buff;

    public void Setup(Buff _buff)
    {
        if (this.buff != _buff)
        {
            if (this.buff != null)
            {
                this.buff.OnEffect -= Shake;
            }

            this.buff = _buff;
            this.buff.OnEffect += Shake;

            this.iconImage.sprite = this.buff.config.icon;
        }
    }

    public void Release()
    {
        if (this.buff != null)
        {
            this.buff.OnEffect -= Shake;
        }

        this.buff = null;
    }

    public void Shake()
    {
        this.effectDtAnim.Replay();
    }
}
