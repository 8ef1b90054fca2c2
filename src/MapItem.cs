/*
 * One house on the map. Setup stores the stage id and starts an async image load into the item's
 * own copy of the material. It also wraps the stage title onto lines of about 11 characters,
 * mirrors the nameplate for right-hand items, and sets the locked state. The static
 * pendingMapItems counts loads still running across all items, and Map reads it to keep input
 * blocked. A click on a revealed stage sets FloorMenu.stageid and opens Inside House; otherwise it
 * shows a locked message.
 */
using System.Collections;
using UnityEngine;

public class MapItem : MonoBehaviour {

    public UITexture houseImage;
    public UIButton houseButton;
    public Transform nameplate;
    public UISprite lockChain;
    public UILabel houseName;
    public AudioClip UnlockedClip, LockedClip;

    public Material HouseMat;
    
    /// <summary>
    /// Start names the button from this value, so the name shows whatever id is set when Start
    /// runs.
    /// </summary>
    string stageid = "unassigned";

    //scale animation
    delegate void OnComplete();

    /// <summary>
    /// Goes up once per Setup and down in each load callback, so it is zero only when every started
    /// load has answered.
    /// </summary>
    public static int pendingMapItems { get; private set; } //total pending stage images

    public string Stageid {
        get { return stageid; }
    }

    // Use this for initialization
    void Start() {

        houseButton.transform.name = "[Button] " + stageid;

        UIEventListener.Get(houseButton.gameObject).onClick += delegate(GameObject go) {
            // Same revealed test as Map: the stage is in user stages and its progress is not
            // hidden. It is checked again at click time.
            bool isAvailable = DataStorage.db["user_game_world_stages"].Has(stageid) && DataStorage.db["user_game_world_stages"][stageid].Get<string>("progress") != "hidden";

            if (isAvailable) {
                houseButton.GetComponent<PlayButtonSound>().audioClip = UnlockedClip;
                System.GC.Collect();
                FloorMenu.stageid = stageid;
                MenuManager.Ins.ShowPanel("Inside House");
            } else {
                MenuManager.Ins.ShowMessage("House locked!", "Unlock the next house by unlocking all the Monsters and Furniture!");
            }
        };
    }

    void OnEnable() {
        // The drag component may be missing. While a tutorial runs it is disabled, so the house
        // cannot drag the list.
        if (houseButton.GetComponent<UIDragPanelContents>() != null)
            houseButton.GetComponent<UIDragPanelContents>().enabled = !TutorialSystem.ins.isActive;
    }


    public void Setup(string stageid, bool left, float visibilityMod) {

        this.stageid = stageid;

        bool userHasStage = DataStorage.db["user_game_world_stages"].Has(stageid) && DataStorage.db["user_game_world_stages"][stageid].Get<string>("progress") != "hidden";
        // The locked placeholder, or a visibility of zero or less, loads locked_img. Any other
        // stage loads its id plus _img.
        string uri = (stageid == "locked") ? "locked_img" : (visibilityMod <= 0) ? "locked_img" : stageid + "_img";
        // A new material per item lets each house hold its own texture.
        houseImage.material = new Material(HouseMat);
        pendingMapItems++;
        AySingleton<MMImageLoader>.instance.SetMaterial(houseImage.material, uri, MMImageLoader.TextureType.HOUSES, 128, 128, delegate(bool success) {
            pendingMapItems--;
            houseImage.enabled = true;
            // Each finished load hides the spinner and unblocks input, but Map's LateUpdate blocks
            // it again while the counter stays above zero.
            MenuManager.Ins.HideSpinner();
            UIManager.instance.blockInput = false;
        });
        SetVisibilityMod(visibilityMod);

        if (stageid == "locked" && !left) {
            Rect uv = houseImage.uvRect;
            uv.width *= -1; //Flip texture for left/right (its symetrical to make it easier to code)
            houseImage.uvRect = uv;
        }

        // Stages missing from game_world_stages are titled ???.
        string stagename = (DataStorage.db["game_world_stages"].Has(stageid)) ? DataStorage.db["game_world_stages"][stageid].Get<string>("title") : "???";
        string[] split = stagename.Split(' ');
        stagename = split[0];
        for (int i = 1; i < split.Length; i++) {
            // Breaks before a word when the current line plus that word would exceed 11
            // characters, counting only text after the last newline. For example, "Big Spooky
            // Mansion": 3 + 6 = 9 gives "Big Spooky", then 10 + 7 = 17 puts Mansion on a new line.
            stagename += (stagename.Length - stagename.LastIndexOf('\n') - 1 + split[i].Length > 11) ? "\n" : " ";                
            stagename += split[i];
        }
        houseName.text = stagename;
        
        // Right-hand items mirror the name label and nameplate by negating their x.
        if (!left) {
            Vector3 pos = houseName.transform.localPosition;
            pos.x *= -1;
            houseName.transform.localPosition = pos;
            pos = nameplate.localPosition;
            pos.x *= -1;
            nameplate.localPosition = pos;
        }        

        SetUnlocked(userHasStage);
        houseButton.GetComponent<UIDragPanelContents>().enabled = !TutorialSystem.ins.isActive;
    }

    public void SetUnlocked(bool unlocked = true) {

        houseButton.GetComponent<PlayButtonSound>().audioClip = (unlocked) ? UnlockedClip : LockedClip;

        lockChain.enabled = !unlocked;
        houseButton.enabled = unlocked;
        houseButton.GetComponent<UIButtonScale>().enabled = unlocked;
    }

    public void SetVisibilityMod(float visibility) {
    }

    /// <summary>
    /// Lerps localScale from its current value toward a uniform modifier over duration seconds,
    /// then snaps to the exact target and calls onComplete. At 60 fps, a duration of 0.5 takes
    /// about 30 frames.
    /// </summary>
    IEnumerator ScaleTo(Transform t, float modifier, float duration, OnComplete onComplete = null) {
        Vector3 start = t.localScale;

        float progress = 0;
        while (progress < 1f) {
            t.localScale = Vector3.Lerp(start, Vector3.one * modifier, progress);
            progress += Time.deltaTime / duration;
            yield return null;
        }

        t.localScale = Vector3.one * modifier;

        if (onComplete != null) onComplete();
    }
}
