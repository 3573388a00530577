using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sprite frame animation: named frame groups played on the SpriteRenderer or Image of this
/// object at frameRate frames a second.
/// </summary>
public class Anim_Frame : MonoBehaviour
{
    [Serializable]
    public class FrameGroup
    {
        public string name;
        public List<Sprite> frames = new List<Sprite>();
    }

    public List<FrameGroup> frameGroups = new List<FrameGroup>();
    public float frameRate = 12f;

    private SpriteRenderer m_spriteRenderer;
    private Image m_image;
    private FrameGroup m_current;
    private bool m_isLoop;
    private bool m_isPlaying;
    private int m_frame;
    private float m_frameTime;
    private List<FrameAnimEvent> m_events = new List<FrameAnimEvent>();

    private void Awake()
    {
        m_spriteRenderer = GetComponent<SpriteRenderer>();
        m_image = GetComponent<Image>();
    }

    public FrameGroup GetFrameGroup(string _name)
    {
        return frameGroups.Find(a => a.name == _name);
    }

    /// <summary>
    /// Starts the named group from its first frame. The same group still playing is left running
    /// unless _isReplay. A looping group runs until another is played; otherwise it stops on its
    /// last frame. _events run once each when their frame is shown; any not reached by the last
    /// frame run then.
    /// </summary>
    public void PlayAnimation(string _name, bool _isReplay = false, bool _isLoop = true, List<FrameAnimEvent> _events = null)
    {
        FrameGroup group = GetFrameGroup(_name);
        if (!_isReplay && m_isPlaying && group == m_current)
        {
            return;
        }
        m_current = group;
        m_isLoop = _isLoop;
        m_isPlaying = true;
        m_events = _events != null ? new List<FrameAnimEvent>(_events) : new List<FrameAnimEvent>();
        m_frameTime = 0;
        ShowFrame(0);
    }

    private void Update()
    {
        if (!m_isPlaying)
        {
            return;
        }
        m_frameTime += Time.deltaTime;
        float interval = 1f / frameRate;
        while (m_isPlaying && m_frameTime >= interval)
        {
            m_frameTime -= interval;
            ShowFrame(m_frame + 1);
        }
    }

    private void ShowFrame(int _frame)
    {
        int count = m_current.frames.Count;
        if (_frame >= count)
        {
            if (!m_isLoop)
            {
                m_isPlaying = false;
                InvokeEvents(int.MaxValue);
                return;
            }
            _frame = 0;
        }
        m_frame = _frame;
        if (count > 0)
        {
            Sprite sprite = m_current.frames[_frame];
            if (m_spriteRenderer != null)
                m_spriteRenderer.sprite = sprite;
            if (m_image != null)
                m_image.sprite = sprite;
        }
        InvokeEvents(_frame);
    }

    /// <summary>
    /// A callback may start another animation, which replaces the event list; the old list is then
    /// left alone.
    /// </summary>
    private void InvokeEvents(int _frame)
    {
        var events = m_events;
        foreach (var e in events.FindAll(a => a.frame <= _frame))
        {
            events.Remove(e);
            e.callback?.Invoke();
            if (m_events != events)
            {
                return;
            }
        }
    }
}
