// Stand-in for Unity 4's legacy Animation: nothing moves; a playing clip fires its AnimationEvents at their time
// (SendMessage-like, to the scripts on the animation's object) and ends after its length.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName = "";
		public float time;
		public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
	}

	public sealed class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
		public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
		// A blank clip lasts 1 s, or up to its last event.
		internal float length { get { float l = 1f; foreach (AnimationEvent e in events) l = Math.Max(l, e.time); return l; } }
		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
	}

	public sealed class Animation : Behaviour
	{
		public AnimationClip clip;
		internal bool placeholder;
		Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		AnimationClip playing;
		float playTime;
		readonly List<AnimationEvent> fired = new List<AnimationEvent>();
		readonly List<AnimationClip> queue = new List<AnimationClip>();

		public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }

		public bool Play() { return clip != null && Begin(clip); }
		public bool Play(string animation)
		{
			AnimationClip c;
			if (!clips.TryGetValue(animation, out c) && clip != null && clip.name == animation) c = clip;
			// With placeholder set, an unknown name gets a blank clip that then plays. Unity
			// instead logs the warning below and plays nothing.
			if (c == null && placeholder) clips[animation] = c = new AnimationClip { name = animation };
			if (c == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			return Begin(c);
		}
		public void PlayQueued(string animation)
		{
			AnimationClip c;
			if (playing == null) Play(animation);
			else if (clips.TryGetValue(animation, out c)) queue.Add(c);
		}
		public void Stop() { playing = null; queue.Clear(); }

		bool Begin(AnimationClip c)
		{
			if (!gameObject.activeInHierarchy) return false;
			playing = c;
			playTime = 0f;
			fired.Clear();
			queue.Clear();
			if (!Engine.animations.Contains(this)) Engine.animations.Add(this);
			return true;
		}

		internal void Cloned(Animation source)
		{
			clips = new Dictionary<string, AnimationClip>(source.clips);
			playing = null;
		}

		// One frame: fire the events whose time has come, then end the clip (or start the queued one) after its length.
		internal void Tick()
		{
			if (playing == null) { Engine.animations.Remove(this); return; }
			if (!enabled || !gameObject.activeInHierarchy) return;
			playTime += Time.deltaTime;
			AnimationClip c = playing;
			List<AnimationEvent> due = c.events.FindAll(e => !fired.Contains(e) && e.time <= playTime + 0.0001f);
			due.Sort((a, b) => a.time.CompareTo(b.time));
			foreach (AnimationEvent e in due) { fired.Add(e); Fire(e); }
			if (playing != c || playTime < c.length) return;
			playing = null;
			if (queue.Count > 0) { AnimationClip next = queue[0]; queue.RemoveAt(0); Begin(next); }
		}

		void Fire(AnimationEvent e)
		{
			bool got = false;
			foreach (Component c in gameObject.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) got |= Engine.Call((MonoBehaviour)c, e.functionName, null);
			if (!got && e.messageOptions == SendMessageOptions.RequireReceiver)
				Debug.LogError("AnimationEvent '" + e.functionName + "' has no receiver! Are you missing a component?");
		}
	}
}
