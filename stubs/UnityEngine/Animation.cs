// Stand-in for Unity 4's legacy Animation: nothing moves; a playing clip fires its AnimationEvents (SendMessage) at their time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName = "";
		public float time;
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
		public AnimationState animationState;
	}

	public sealed class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
		float clipLength = 1f;
		public float length { get { float l = clipLength; foreach (AnimationEvent e in eventList) l = Math.Max(l, e.time); return l; } set { clipLength = value; } }
		public float frameRate = 60f;
		public WrapMode wrapMode;
		public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
		public AnimationEvent[] events { get { return eventList.ToArray(); } set { eventList.Clear(); eventList.AddRange(value); } }
		public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }
	}

	public sealed class AnimationState
	{
		internal Animation owner;
		internal readonly HashSet<AnimationEvent> fired = new HashSet<AnimationEvent>();
		public AnimationClip clip;
		public string name;
		public float time, speed = 1f, weight;
		public bool enabled;
		public WrapMode wrapMode;
		public int layer;
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return time / length; } set { time = value * length; } }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public bool animatePhysics;
		internal bool placeholder;
		bool wasActive;
		List<AnimationState> states = new List<AnimationState>();
		List<AnimationState> queued = new List<AnimationState>();

		AnimationState State(string name, bool create)
		{
			foreach (AnimationState s in states) if (s.name == name) return s;
			if (clip != null && clip.name == name || create) { AddClip(clip != null && clip.name == name ? clip : new AnimationClip(), name); return states[states.Count - 1]; }
			return null;
		}
		public AnimationState this[string name] { get { return State(name, false); } }
		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { owner = this, clip = clip, name = newName, wrapMode = clip.wrapMode });
		}
		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }
		public int GetClipCount() { return states.Count; }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		public bool Play() { return clip != null && Play(clip.name ?? ""); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation, PlayMode mode) { return Play(animation); }
		public bool Play(string animation)
		{
			if (clip != null && string.IsNullOrEmpty(clip.name)) clip.name = "Default";
			if (string.IsNullOrEmpty(animation) && clip != null) animation = clip.name;
			AnimationState s = State(animation, placeholder);
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
				return false;
			}
			if (!gameObject.activeInHierarchy) return false;
			foreach (AnimationState o in states) o.enabled = false;
			queued.Clear();
			Begin(s);
			return true;
		}
		void Begin(AnimationState s)
		{
			s.enabled = true;
			s.time = 0f;
			s.fired.Clear();
			if (!Engine.animations.Contains(this)) Engine.animations.Add(this);
		}
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState s = State(animation, placeholder);
			if (s == null) return null;
			if (queue == QueueMode.PlayNow || !isPlaying) { Play(animation); return s; }
			queued.Add(s);
			return s;
		}
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Blend(string animation) { }
		public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } queued.Clear(); }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
		public void Sample() { }
		public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }

		internal void AutoPlay(bool active)
		{
			if (active && !wasActive && enabled && playAutomatically && clip != null) Play();
			wasActive = active;
		}
		internal void Cloned(Animation source)
		{
			states = source.states.ConvertAll(s => new AnimationState { owner = this, clip = s.clip, name = s.name, wrapMode = s.wrapMode, speed = s.speed });
			queued = new List<AnimationState>();
			wasActive = false;
		}

		// One frame: advance playing states, fire the events whose time has come, end or loop the clip.
		internal void Tick()
		{
			if (destroyed || !enabled || !gameObject.activeInHierarchy) return;
			foreach (AnimationState s in states.ToArray())
			{
				if (!s.enabled) continue;
				s.time += Time.deltaTime * s.speed;
				List<AnimationEvent> due = s.clip.eventList.FindAll(e => !s.fired.Contains(e) && e.time <= s.time + 0.0001f);
				due.Sort((a, b) => a.time.CompareTo(b.time));
				foreach (AnimationEvent e in due) { s.fired.Add(e); Fire(e, s); }
				if (s.time < s.clip.length) continue;
				WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
				if (mode == WrapMode.Loop || mode == WrapMode.PingPong) { s.time -= s.clip.length; s.fired.Clear(); }
				else if (mode != WrapMode.ClampForever)
				{
					s.enabled = false;
					if (queued.Count > 0) { AnimationState next = queued[0]; queued.RemoveAt(0); Begin(next); }
				}
			}
			if (!isPlaying) Engine.animations.Remove(this);
		}

		void Fire(AnimationEvent e, AnimationState s)
		{
			e.animationState = s;
			bool got = false;
			foreach (Component c in gameObject.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = Engine.FindMethod(c.GetType(), e.functionName, null);
				if (m == null) continue;
				got = true;
				ParameterInfo[] ps = m.GetParameters();
				object arg = null;
				if (ps.Length == 1)
				{
					Type t = ps[0].ParameterType;
					arg = t == typeof(AnimationEvent) ? e : t == typeof(string) ? e.stringParameter : t == typeof(float) ? e.floatParameter
						: t == typeof(int) ? e.intParameter : typeof(Object).IsAssignableFrom(t) ? (object)e.objectReferenceParameter : null;
				}
				Engine.Invoke(c, m, arg);
			}
			if (!got && e.messageOptions == SendMessageOptions.RequireReceiver)
				Debug.LogError("AnimationEvent '" + e.functionName + "' has no receiver! Are you missing a component?");
		}
	}
}
