/*
 * Builds the sign-up scene with the same Begin, builders, End pattern as the game scene. Build
 * wires Init with the register, loading, splash and EULA panels and their controls, while
 * Persistent fills ResourcesToPersistent from files on disk at build time. Menus and Dialogs are
 * public because the game scene builds the same objects through them.
 */
using System.IO;
using UnityEngine;
using static Make;

// Level 0, "Init": the sign-up scene as Unity loads it (splash, register, EULA, loading; the dialogs).
static class InitScene {
	public static void Build() {
		Begin();
		Cam("Main Camera", "MainCamera");
		Go("[InitConfig]", null, typeof(InitConfig));
		// Reads the Assets folder now, while the scene is built, not when it activates.
		Persistent();

		UIPanelManager pm = Manager("[PanelManager] Init");
		// Register and loading are children of the manager, so Hidden only deactivates them.
		UITransitionPanel register = Panel("[Panel] Register", pm.transform, "Welcome to Small Things!");
		Label("Hint", register.transform, "Enter your email address to sign up, or skip.");
		UITransitionPanel loading = Panel("[Panel] Loading", pm.transform, "Loading...");
		Hidden(register.gameObject);
		Hidden(loading.gameObject);
		// Splash and EULA are roots; Hidden removes them from the root list, so End leaves them
		// off.
		UITransitionPanel splash = Panel("[Panel] Splash", null, "Small Things");
		Hidden(splash.gameObject);
		UITransitionPanel eula = Panel("[Panel] EULA", null, "End User License Agreement");
		Hidden(eula.gameObject);
		Label("Text", eula.transform, "Please read and accept the terms of use.");

		Init init = Add<Init>("[Init]", null);
		init.pm = pm;
		init.EmailField = TextInput("Email", register.transform);
		// No text is passed, so the button's label reads its name, "Sign Up".
		init.SignupButton = Button("Sign Up", register.transform);
		init.SkipButton = Button("Skip", register.transform);
		// The database template is a TextAsset holding "{}" and named "SmallThings.json".
		init.DatabaseTemplate = new TextAsset("{}") { name = "SmallThings.json" };
		init.EULAPanel = eula;
		init.SplashPanel = splash;
		init.LoadingPanel = loading;
		init.ConfirmEULA = Button("Confirm", eula.transform);
		init.CloseEULA = Button("Close", eula.transform);
		init.CheckboxEULA = Checkbox("Checkbox", eula.transform, "Do not contact me by email");
		init.TermsLink = Button("Terms", eula.transform, "Terms of use");
		// No header here, so the MenuManager's CurrencyHeader stays null in this scene.
		init.mm = Menus(pm, null);
		Dialogs();
		End();
	}

	// ResourcesToPersistent with the placeholder bundles and images shipped under Assets/.
	static void Persistent() {
		// The component is created even when the folder is missing, then left with empty lists.
		// Only direct subfolders are read. "Images" gives one texture per PNG, named without
		// extension (Images/house.png becomes "house"); LoadImage replaces the 2x2 size. Any other
		// folder becomes one Android bundle named after it, holding every file as text with its
		// extension, e.g. Data/a.json as "a.json" in bundle "Data".
		ResourcesToPersistent rtp = Add<ResourcesToPersistent>("[ResourcesToPersistent]", null);
		string assets = Path.Combine(System.AppContext.BaseDirectory, "Assets");
		if (!Directory.Exists(assets)) return;
		foreach (string dir in Directory.GetDirectories(assets)) {
			if (Path.GetFileName(dir) == "Images") {
				foreach (string file in Directory.GetFiles(dir, "*.png")) {
					Texture2D image = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
					image.LoadImage(File.ReadAllBytes(file));
					rtp.ImageList.Add(image);
				}
				continue;
			}
			ResourcesToPersistent.Bundle bundle = new ResourcesToPersistent.Bundle { FolderName = Path.GetFileName(dir) };
			foreach (string file in Directory.GetFiles(dir))
				bundle.TextFiles.Add(new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(file) });
			rtp.BundleListAndroid.Add(bundle);
		}
	}

	// MenuManager with its spinner (both scenes).
	public static MenuManager Menus(UIPanelManager pm, Transform header) {
		MenuManager mm = Add<MenuManager>("[MenuManager]", null);
		mm.PanelManager = pm;
		mm.CurrencyHeader = header;
		// The spinner is a sprite child of the manager.
		mm.GenericSpinner = Pic("[Spinner]", mm.transform).transform;
		mm.MessageBoxPrefab = MessageBoxPrefab();
		return mm;
	}

	static Transform MessageBoxPrefab() {
		// A template under the prefab root; its three buttons get no Label child but each gets a
		// MeshRenderer, and the two side buttons get LabelStroke "Text" children.
		MessageBox box = Prefab("[Panel] Message", typeof(UIPanel), typeof(MessageBox)).GetComponent<MessageBox>();
		box.MessageText = Add<LabelStroke>("Message", box.transform);
		box.CloseButton = Button<UIButton>("[Button] Close Message", box.transform).transform;
		box.Button1 = Button<UIButton>("[Button] Message Left", box.transform).transform;
		box.Button2 = Button<UIButton>("[Button] Message Right", box.transform).transform;
		foreach (Transform t in new[] { box.CloseButton, box.Button1, box.Button2 }) t.gameObject.AddComponent<MeshRenderer>();
		box.Button1Text = Add<LabelStroke>("Text", box.Button1);
		box.Button2Text = Add<LabelStroke>("Text", box.Button2);
		return box.transform;
	}

	// GenericDialog and AnimBox (both scenes); off screen until a script brings them in.
	public static void Dialogs() {
		// Each dialog root gets a UIPanel and is moved to NIRVANA after Go placed it.
		GenericDialog gd = Add<GenericDialog>("[Dialog] Generic", null, typeof(UIPanel));
		gd.transform.position = BelvaviaUtil.NIRVANA;
		// Anim adds a default clip plus "BringIn" and "Loop".
		gd.anim = Anim("Anim", gd.transform, "BringIn", "Loop");
		gd.box = Go("Box", gd.anim.transform).transform;
		gd.title = Label("Title", gd.box);
		gd.titleShadow = Label("TitleShadow", gd.box);
		gd.desc = Label("Description", gd.box);
		gd.cloudThing = Pic("Cloud", gd.box);
		gd.Clock = Go("Clock", gd.box);
		gd.timeText = Label("Time", gd.Clock.transform);
		gd.Currency = Go("Currency", gd.box);
		gd.beanzText = Label("Beanz", gd.Currency.transform);
		gd.buttonOkay = Button("[Button] Okay", gd.box, "Okay");
		// LabelOf finds the "Label" child Button just made, so buttonText and buttonCancelText
		// hold those labels.
		gd.buttonText = LabelOf(gd.buttonOkay);
		gd.buttonCancel = Button("[Button] Cancel", gd.box, "Cancel");
		gd.buttonCancelText = LabelOf(gd.buttonCancel);

		AnimBox ab = Add<AnimBox>("[AnimBox]", null, typeof(UIPanel));
		ab.transform.position = BelvaviaUtil.NIRVANA;
		ab.anim = Anim("Anim", ab.transform);
		ab.text = Add<TextMesh>("Text", ab.anim.transform);
		ab.button = Button("[Button] AnimBox OK", ab.anim.transform, "OK");
	}
}
