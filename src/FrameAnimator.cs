/*
 * Sprite-swap animation: FrameAnimator holds named FrameAnimation clips, and SetAnimationState
 * selects one and shows its first frame. Update advances a frame once that frame's duration has
 * passed. At the end of a clip it loops or hands over to the named follow-up clip.
 */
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

public class FrameAnimator : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public FrameAnimation[] animations;

    FrameAnimation currentAnimation;
    int frameIndex;
    float frameTime;

    public void SetAnimationState(string name, bool restart = false)
    {
        // A request for the clip that is already playing is ignored unless restart is set, so
        // calling this every frame does not reset it.
        if (currentAnimation != null && currentAnimation.name == name && !restart)
            return;

        currentAnimation = Array.Find(animations, a => a.name == name);
        frameIndex = 0;
        frameTime = 0;
        spriteRenderer.sprite = currentAnimation.frames[0].sprite;
    }

    void Update()
    {
        if (currentAnimation == null)
            return;

        frameTime += Time.deltaTime;
        if (frameTime < currentAnimation.frames[frameIndex].duration)
            return;

        // Any overshoot is dropped, and at most one frame advances per Update; a 0.1 s frame at 60
        // fps shows for about six updates.
        frameTime = 0;
        if (frameIndex < currentAnimation.frames.Length - 1)
            frameIndex++;
        else if (currentAnimation.loop)
            frameIndex = 0;
        else if (!string.IsNullOrEmpty(currentAnimation.resolutionAnimation))
        {
            SetAnimationState(currentAnimation.resolutionAnimation);
            return;
        }
        // A non-looping clip with no follow-up stays on its last frame.
        spriteRenderer.sprite = currentAnimation.frames[frameIndex].sprite;
    }
}
