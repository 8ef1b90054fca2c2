/*
 * Shows text messages one at a time in an animated box with a dismiss button. Queue adds a message
 * and shows the box if nothing is on screen. _Show dequeues the next message, plays the animation
 * and hides the button; an animation event added in Start shows the button again through
 * AnimBoxListener. Each click either moves on to the next queued message or parks and hides the
 * box, then runs the dismissed message's callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimBox : MonoBehaviour {
	
	public static AnimBox ins;

	public Animation anim;
	public TextMesh text;
	public UIButton button;

	/// <summary>
	/// Stays true from the first _Show until the click that empties the queue, so Queue never
	/// interrupts a message already on screen.
	/// </summary>
	private bool active;

	public delegate void OnDismiss();
	private struct QueuedMessage {
		public string msg;
		public OnDismiss cb;
	};
	private Queue<QueuedMessage> msgQueue;

	// Singleton
	void Awake() {
		ins = this;
		msgQueue = new Queue<QueuedMessage>();

		// The listener sits on the animation's object so that the ShowButton event added in Start
		// reaches it.
		anim.gameObject.AddComponent<AnimBoxListener>().button = button.gameObject;
	}

	void Start() {
		DataStorage.DatabaseReady onDBReady = null;
		onDBReady = delegate {
			DataStorage.onDatabaseReady -= onDBReady;
		};
		if (DataStorage.ready())
			onDBReady();
		else
			DataStorage.onDatabaseReady += onDBReady;

		anim.clip.AddEvent(
			new AnimationEvent() {
				time = 1,
				functionName = "ShowButton",
				messageOptions = SendMessageOptions.DontRequireReceiver
			}
		);
	}
	

	/**
	 * Queue a message for the anim box
	 * @param string message to be shown
	 * @param delegate onDismiss called when the messageis dismissed
	 */
	public void Queue(string _msg, OnDismiss _cb = null) {
		QueuedMessage qm;
		qm.msg = _msg;
		qm.cb = _cb;
		msgQueue.Enqueue(qm);

		if (!active)
			_Show();
	}

	private void _Show() {
		active = true;
		
		QueuedMessage qm = msgQueue.Dequeue();

		gameObject.SetActiveRecursively(true);
		transform.localPosition = new Vector3(0, 0, -500);
		
		text.text = qm.msg;
		
		// The handler is assigned rather than added, so it replaces the previous message's
		// handler. The dismissed message's callback runs after the next message is already shown.
		UIEventListener.Get(button.gameObject).onClick = delegate(GameObject go) {
			if (msgQueue.Count > 0) { // Show queued message
				anim.Stop();
				_Show();
			} else { // No messages left in queue, hide AnimBox

				transform.position = BelvaviaUtil.NIRVANA;
				gameObject.SetActiveRecursively(false);

				active = false;
			}

			if (qm.cb != null)
				qm.cb();
		};
		
		anim.Play();
		button.gameObject.SetActiveRecursively(false);
	}

}

class AnimBoxListener : MonoBehaviour {
	[HideInInspector] public GameObject button;
	
	void ShowButton() {
		button.SetActiveRecursively(true);
	}
}
