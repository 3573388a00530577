/*
 * Plays the assigned DtAnimBehavior animation on this GameObject when Play is called.
 */
using GameModules.DtAnim;
using UnityEngine;


public class PlayEffect : MonoBehaviour
{
    public DtAnimBehavior dtAnimBehavior;
    public void Play()
    {
        dtAnimBehavior.DOPlay(this.gameObject,null);
    }
}
