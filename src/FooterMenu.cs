/*
 * Drives the footer's slide-up menu. The menu button toggles it unless a tutorial is active. Each
 * entry in buttons opens a panel through a UIPanelManager or a UITransitionPanel, then closes the
 * menu. Opening and closing both block UI input for about 0.125 s in a coroutine and move blackBG
 * in or out, and isOpen stops double opens or closes. Awake fills the version label at once, or
 * once the database reports ready.
 */
using UnityEngine;
using System.Collections;
using System;

public class FooterMenu : MonoBehaviour {

    public UIPanelManager PanelManager;

    public UIPanelManager GamePanelManager;

    public UIPanelManager TrackerPanelManager;

    public UIButton menuButton;

    public UITransitionPanel footerMenu;
    
    public UILabel versionText;

    public Collider blackBG;

    public UIButton exitBtn;
    
    public FooterButton[] buttons;

    /// <summary>
    /// Used as indexes into buttons, so the inspector array needs at least four entries in this
    /// order.
    /// </summary>
    private enum FooterButtons
    {
        TRACKER = 0,
        OPTIONS = 1,
        LOGS = 2,
        HELP = 3
    }


    [System.Serializable]
    public class FooterButton
    {
        public UIButton button;
        public UILabel text;
        internal Color fontColour;
    }

    public static FooterMenu ins;

    /// <summary>
    /// Position captured in Awake; Reset restores it while a tutorial runs.
    /// </summary>
    Vector3 oldPos;

    void Awake() { 
        ins = this;
        oldPos = transform.localPosition;

        if (DataStorage.ready()) {
            // Outside production, the label also shows the id from the database's user record.
            versionText.text = "version "+ BelvaviaUtil.getVersion() + (Config.production ? "" : " : userid=" + DataStorage.db["user"].Get<int>("id"));
        } else {

            DataStorage.onDatabaseReady += delegate() {
                versionText.text = "version " + BelvaviaUtil.getVersion() + (Config.production ? "" : " : userid=" + DataStorage.db["user"].Get<int>("id"));
            };
        }
    }

    void Start() {

        UIEventListener.Get(menuButton.gameObject).onClick += delegate(GameObject go) {
            if (!TutorialSystem.ins.isActive) {
                if (isOpen) HideMenu();
                else ShowMenu();
            }            
        };

        // The menu starts dismissed, matching isOpen being false.
        footerMenu.Dismiss();
        
        SetupButton(buttons[(int)FooterButtons.TRACKER].button, "[Panel] Entry", TrackerPanelManager);
        SetupButton(buttons[(int)FooterButtons.OPTIONS].button, "[Panel] Options", PanelManager);
        // Logs is not reached through a panel manager; its own UITransitionPanel is brought in
        // instead.
        SetupButton(buttons[(int)FooterButtons.LOGS].button, Logs.Ins.gameObject);
        SetupButton(buttons[(int)FooterButtons.HELP].button, "[Panel] Help", PanelManager);
    }

    private void SetupButton(UIButton button, GameObject goWithTransPanel) {
        UIEventListener.Get(button.gameObject).onClick += delegate(GameObject go) {
            goWithTransPanel.GetComponent<UITransitionPanel>().BringIn();
            HideMenu();
        };
    }

    private void SetupButton(UIButton button, string panelToBringIn, UIPanelManager pm) {
        UIEventListener.Get(button.gameObject).onClick += delegate(GameObject go) {
            pm.BringIn(panelToBringIn, UIPanelManager.MENU_DIRECTION.Auto);
            HideMenu();
        };
    }

    public void Hide() {
        transform.localPosition = BelvaviaUtil.NIRVANA;
    }

    public void Show() {
        transform.localPosition = Vector3.zero;
    }

    void ForceShowMenu() {
        menuButton.isEnabled = true;
        ShowMenu();
    }

    /// <summary>
    /// Holds the logical state and changes before the animation ends, so a toggle during the
    /// blocked window already sees the new value.
    /// </summary>
    bool isOpen = false;

    void ShowMenu() {
        // A disabled menu button also stops opens made from code, which is why ForceShowMenu
        // enables it first.
        if (!menuButton.isEnabled || isOpen) return;
        isOpen = true;

        UIManager.instance.blockInput = true;

        StartCoroutine(_ShowMenu());
        footerMenu.BringIn();
    }

    IEnumerator _ShowMenu() {
        blackBG.transform.localPosition = new Vector3(0, 0, 5);

        float t = 0f;
        while (t < 1f) {
            // Dividing by 0.125 makes t reach 1 after about 0.125 s. At 16 ms per frame, t grows
            // by 0.128 a frame and passes 1 after 8 frames.
            t += Time.deltaTime / 0.125f;

            yield return null;
        }
        
        // Input is released only after the wait, so clicks during the transition are ignored.
        UIManager.instance.blockInput = false;
    }

    public void GoBack() {
        PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
    }

    void HideMenu() {
        if (isOpen) {
            isOpen = false;                        

            UIManager.instance.blockInput = true;
            StartCoroutine(_HideMenu());

            footerMenu.Dismiss();
        }
    }

    IEnumerator _HideMenu() {
        float t = 1f;

        while (t > 0f) {
            t -= Time.deltaTime / 0.125f;

            yield return null;
        }        

        // Once the close delay ends, the backdrop moves to y -960 and input is handed back.
        blackBG.transform.localPosition = new Vector3(0, -960, 5);
        UIManager.instance.blockInput = false;
    }

    public void SetMenuButtonState(bool enabled) {
        menuButton.isEnabled = enabled;
        // Disabling also closes an open menu; HideMenu does nothing if the menu is already closed.
        if (!enabled) HideMenu();
    }

    public void BringToFront() {
        // Pulls the footer to z -500 only while a tutorial runs. Reset restores the Awake position
        // under the same condition.
        if (TutorialSystem.ins.isActive) transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -500f);
    }
    public void Reset() {
        if (TutorialSystem.ins.isActive) transform.localPosition = oldPos;
    }
}
