// Stand-in for the skeletal-animation runtime: SkeletonAnimation and the Spine animation state,
// skeleton and slots. No bones or drawing: each animation plays for a fixed 2 s of game time,
// raising its Event half-way (named after the animation), Complete when it ends, and End when a
// non-looping one ends or is replaced.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
    public string initialSkinName;
    public bool loop;
    public Spine.AnimationState state;
    public Spine.Skeleton skeleton;
    private string animationName;

    public string AnimationName
    {
        get { return state.currentAnimation; }
        set
        {
            animationName = value;
            if (state.currentAnimation != value) state.SetAnimation(0, value, loop);
        }
    }

    private void Awake() { Reset(); }

    /// <summary>Rebuilds the skeleton with initialSkinName and restarts the set animation.</summary>
    public void Reset()
    {
        skeleton = new Spine.Skeleton { skinName = initialSkinName };
        state = new Spine.AnimationState();
        if (!string.IsNullOrEmpty(animationName)) state.SetAnimation(0, animationName, loop);
    }

    private void Update() { state.Update(Time.deltaTime); }
}

namespace Spine
{
    using System.Collections.Generic;

    public class Event
    {
        public readonly string Name;
        public Event(string name_in) { Name = name_in; }
    }

    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Spine.Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public const float animationDuration = 2f;

        public event StartEndDelegate End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        public string currentAnimation;
        private bool isLooping, isPlaying, isEventRaised;
        private float animationTime;
        private int loopCount;

        public void SetAnimation(int trackIndex, string animationName_in, bool loop_in)
        {
            if (isPlaying && End != null) End(this, trackIndex);
            currentAnimation = animationName_in;
            isLooping = loop_in;
            isPlaying = true;
            isEventRaised = false;
            animationTime = 0;
            loopCount = 0;
        }

        public void Update(float delta)
        {
            if (!isPlaying) return;
            animationTime += delta;
            if (!isEventRaised && animationTime >= animationDuration / 2)
            {
                isEventRaised = true;
                if (Event != null) Event(this, 0, new Spine.Event(currentAnimation));
            }
            if (animationTime < animationDuration - 0.0001f) return;
            loopCount++;
            if (isLooping)
            {
                animationTime = 0;
                isEventRaised = false;
                if (Complete != null) Complete(this, 0, loopCount);
                return;
            }
            isPlaying = false;
            if (Complete != null) Complete(this, 0, loopCount);
            if (End != null) End(this, 0);
        }
    }

    public class Skeleton
    {
        public string skinName;
        public readonly SkeletonData Data = new SkeletonData();
    }

    public class SkeletonData
    {
        private readonly Dictionary<string, SlotData> slots = new Dictionary<string, SlotData>();

        /// <summary>
        /// An unknown slot name gives a new, empty SlotData in this stub, unlike Spine, whose
        /// FindSlot returns null.
        /// </summary>
        public SlotData FindSlot(string slotName)
        {
            if (!slots.ContainsKey(slotName)) slots[slotName] = new SlotData();
            return slots[slotName];
        }
    }

    public class SlotData
    {
        public string AttachmentName;
    }
}
