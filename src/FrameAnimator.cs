using System;
using UnityEngine;

[Serializable]
public class Frame
{
    public Sprite sprite;
    public float duration;

    public Frame(Sprite sprite, float duration)
    {
        this.sprite = sprite;
        this.duration = duration;
    }
}

[Serializable]
public class FrameAnimation
{
    public string name;
    public bool loop;
    public Frame[] frames;
    public string resolutionAnimation;

    public FrameAnimation(string name, bool loop, Frame[] frames, string resolutionAnimation)
    {
        this.name = name;
        this.loop = loop;
        this.frames = frames;
        this.resolutionAnimation = resolutionAnimation;
    }
}
