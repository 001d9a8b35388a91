using UnityEngine;
using System;

/// <summary>
/// Plays the animations of a Spine skeleton; connectedAnimation (the shadow) follows its animations
/// and facing.
/// </summary>
public class BaseSkeletonAnimation : MonoBehaviour {

    public event Action<BaseSkeletonAnimation> onAnimationFinished_evnt;
    public event Action<string> onAnimationEvent_evnt;

    public BaseSkeletonAnimation connectedAnimation;

    [HideInInspector]
    public SkeletonAnimation skeletonAnimation;

    public bool isFlippedX;

    private void Awake()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
        skeletonAnimation.state.Complete += onComplete;
        skeletonAnimation.state.Event += onEvent;
    }

    public SkeletonAnimation getSkeletonAnimation()
    {
        return skeletonAnimation;
    }

    /// <summary>
    /// Flipped means facing left: the sign of localScale.x turns negative.
    /// </summary>
    public void changeFlipX(bool isFlippedX_in)
    {
        isFlippedX = isFlippedX_in;
        float scaleX = Math.Abs(transform.localScale.x) * (isFlippedX ? -1 : 1);
        transform.localScale = new Vector3(scaleX, transform.localScale.y, transform.localScale.z);

        if (connectedAnimation != null)
        {
            connectedAnimation.changeFlipX(isFlippedX_in);
        }
    }

    /// <summary>
    /// Soft animations loop, the others play once and then raise onAnimationFinished_evnt. The
    /// animation already playing is restarted only when hard.
    /// </summary>
    public void changeAnimation(string animationName_in, bool isSoft, bool isHard)
    {
        if (connectedAnimation != null)
        {
            connectedAnimation.changeAnimation(animationName_in, isSoft, isHard);
        }

        if (skeletonAnimation.AnimationName == animationName_in && !isHard) return;

        skeletonAnimation.loop = isSoft;
        skeletonAnimation.state.SetAnimation(0, animationName_in, isSoft);
    }

    private void onComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!skeletonAnimation.loop && onAnimationFinished_evnt != null)
        {
            onAnimationFinished_evnt(this);
        }
    }

    private void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (onAnimationEvent_evnt != null)
        {
            onAnimationEvent_evnt(e.Name);
        }
    }
}
