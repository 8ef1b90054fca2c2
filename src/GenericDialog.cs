/*
 * A single shared dialog, reached through ins. Callers fill in the title, description, optional
 * image, currency, time and button texts, then show it with BringIn. The okay button runs every
 * callback added with AddButtonCallback and then hides the dialog; cancel only hides it. Hide
 * clears the callbacks, so they last for one showing. The layout setters move the description and
 * buttons depending on whether an image, a cancel button or a beanz amount is present.
 */
using UnityEngine;
using System.Collections;

public class GenericDialog : MonoBehaviour {

    public static GenericDialog ins;
    public Animation anim;
    public Transform box;

    public UIButton buttonOkay, buttonCancel;

    public UILabel buttonText, buttonCancelText, title, titleShadow, desc, beanzText, timeText;

    /// <summary>
    /// Description height from the scene layout, recorded in Start and restored by SetBeanz for
    /// amounts of zero or more.
    /// </summary>
    float defaultDescTextPos;

    public GameObject Clock, Currency;
    public UISprite cloudThing;

    public delegate void DialogueConfirmationCallback();

    /// <summary>
    /// Each AddButtonCallback call appends to this multicast event, and Hide resets it to null.
    /// </summary>
    event DialogueConfirmationCallback buttonTempCallbacks;

    float buttonBrightnessMod = 1f;

    void Awake() {
        ins = this;
    }

    void Start() {
        Vector3 cancelButtonPos = buttonCancel.transform.localPosition;
        // Cancel sits at x 100, and SetDescriptionAndImage moves okay to x -100 when cancel is
        // shown, so the pair is symmetric.
        cancelButtonPos.x = 100f;
        buttonCancel.transform.localPosition = cancelButtonPos;
        defaultDescTextPos = desc.transform.localPosition.y;

        UIEventListener.Get(buttonOkay.gameObject).onClick += delegate(GameObject go) {
            // Callbacks must run before Hide, because Hide clears them.
            if(buttonTempCallbacks != null) buttonTempCallbacks();
            Hide();
        };

        UIEventListener.Get(buttonCancel.gameObject).onClick += delegate(GameObject go) {
            Hide();
        };
    }

    public void BringIn(float yposition = 0f) {
        // Every showing resets the okay button to scale 1.
        SetButtonScale();
        transform.localPosition = new Vector3(0, 0, -380);
        Vector3 animPos = anim.transform.localPosition;
        animPos.y = yposition;
        anim.transform.localPosition = animPos;
        // Stopping first makes a dialog that is already animating restart BringIn before Loop is
        // queued.
        anim.Stop();
        anim.Play("BringIn");
        anim.PlayQueued("Loop");

        gameObject.SetActiveRecursively(true);
    }

    public void Hide() {
        buttonTempCallbacks = null;
        StartCoroutine(_Hide());
    }

    IEnumerator _Hide() {
        // Moves the dialog to BelvaviaUtil.NIRVANA instead of deactivating it; BringIn puts it
        // back at the origin with z -380.
        transform.position = BelvaviaUtil.NIRVANA;
        yield return null;
    }

    public void AddButtonCallback(DialogueConfirmationCallback cb) {
        buttonTempCallbacks += cb;
    }

    public void SetTitle(string text) {
        title.text = text;
        titleShadow.text = text;
    }

    /// <summary>
    /// Without an image, the text is centred over 430 units. With an image, it is left-pivoted, 270
    /// wide and shifted 40 left; the image is reparented beside cloudThing at z -10, and cloudThing
    /// is shown only in that case.
    /// </summary>
    public void SetDescriptionAndImage(string text, Transform image = null, bool hasCancelButton = false) {

        desc.text = text;

        if (image == null) {
            desc.pivot = UIWidget.Pivot.Center;
            desc.lineWidth = 430;
            desc.transform.localPosition = new Vector3(0f, -15f, 0f);
        } else {
            desc.pivot = UIWidget.Pivot.Left;
            desc.lineWidth = 270;
            desc.transform.localPosition = new Vector3(-40f, -15f, 0f);
        }

        buttonCancel.gameObject.SetActiveRecursively(hasCancelButton);

        Vector3 okayButtonPos = buttonOkay.transform.localPosition;
        okayButtonPos.x = (hasCancelButton) ? -100 : 0;
        buttonOkay.transform.localPosition = okayButtonPos;

        cloudThing.enabled = (image != null);
        if (image == null) return;

        image.parent = cloudThing.transform.parent;
        image.localPosition = new Vector3(0, 0, -10);
    }

    public void SetBeanz(int numBeanz) {
        // A negative amount hides Currency and puts the description at y -15. Any other amount
        // restores the height recorded in Start and writes the number.
        if (numBeanz < 0) {
            desc.transform.localPosition = new Vector3(desc.transform.localPosition.x, -15f, desc.transform.localPosition.z);
            Currency.SetActiveRecursively(false);
        } else {
            desc.transform.localPosition = new Vector3(desc.transform.localPosition.x, defaultDescTextPos, desc.transform.localPosition.z);
            beanzText.text = numBeanz.ToString();
        }
    }

    public void SetTime(string time) {
        // An empty string hides Clock and leaves timeText unchanged.
        if (time == string.Empty) {
            Clock.SetActiveRecursively(false);
            return;
        }
        timeText.text = time;
    }

    public void SetButtonText(string okayText, string cancelText = "Cancel") {
        buttonText.text = okayText;
        buttonCancelText.text = cancelText;
    }

    public void SetButtonScale(float x = 1f, float y = 1f) {

        buttonOkay.transform.localScale = new Vector3(x, y, 1f);
        // Swapping in a new UIButtonScale lets the fresh component take the scale just set as its
        // base scale.
        Destroy(buttonOkay.gameObject.GetComponent<UIButtonScale>());
        buttonOkay.gameObject.AddComponent<UIButtonScale>();
    }
}
