/*
 * Builds the game scene with the Make helpers: Build runs Begin, then one builder per area, then
 * End. Each builder creates objects, parents them and assigns the component fields their scripts
 * read. Parentless objects stay inactive in Make's root list until End turns them on together. Few
 * values pass between builders: the game panel manager, the tracker manager and the pinata menu
 * feed later wiring. The scene also reuses InitScene's MenuManager and dialog builders. Templates
 * go under the inactive prefab root, and Hidden keeps chosen objects off after End.
 */
using System.Collections.Generic;
using UnityEngine;
using static Make;

// Level 1, "smallthings_nav": the game scene as Unity loads it: the panel managers and their panels,
// the footer, the currency header, the dialogs, the game's systems and the prefabs their fields take.
static class GameScene {
	public static void Build() {
		// Begin must come first: it empties the root list left by any earlier build and creates
		// the prefab root that Prefab and every template field below parent into.
		Begin();
		// Parentless, so the camera and its AudioSource stay inactive until End.
		Cam("Main Camera", "MainCamera").gameObject.AddComponent<AudioSource>();
		Go("[FakeServer]", null, typeof(FakeServer));
		Go("[InitConfig]", null, typeof(InitConfig)); // read again here: a new user's sign-up clears the prefs
		Go("[BeanzIncrementer]", null, typeof(BeanzIncrementer));
		// The tracker manager is its own root; Tracker fills it with the Entry and Logs panels and
		// also adds the pool and meal picker roots.
		UIPanelManager tracker = Manager("[PanelManager] Tracker");
		Tracker(tracker);
		// The panels first, their manager after them: their Awake and Start run before it hides all but the map.
		Transform main = Go("[PanelManager] SmallThings", null).transform;
		// The map panel is returned here because it becomes the manager's initial panel.
		UITransitionPanel map = MapPanel(main);
		House(main);
		PinataMenu pinata = PinataGame(main);
		Shelf(main);
		Options(main);
		Help(main);
		// Plain gives each panel a Close button whose click dismisses through the panel's manager
		// when one is set, else the panel alone.
		Plain("[Panel] Welcome Back", main, "Welcome Back!", "[Button] Close Welcome Back");
		Plain("[Panel] Buy Zwonk", main, "Buy Zwonk", "[Button] Close Buy Zwonk");
		// Added to the same root that already holds every panel built above, which Go left
		// inactive.
		UIPanelManager pm = main.gameObject.AddComponent<UIPanelManager>();
		pm.initialPanel = map;
		pm.deactivateAllButInitialAtStart = true;
		// BringIn looks the panel up by name, so this string has to match the name Shelf gives its
		// panel; renaming either side breaks the shelf button. The delegate captures pm for later
		// clicks.
		UIEventListener.Get(pinata.BuyPinatasButton.gameObject).onClick += delegate(GameObject go) { pm.BringIn("[Panel] Buy Pinatas"); };
		MinigameManager mg = Add<MinigameManager>("[MinigameManager]", null);
		// GetComponent<UIPanel> returns the UITransitionPanel that Panel put on the pinata object,
		// since it derives from UIPanel; the entry ties the ID "pinata" to that panel.
		mg.MinigameList.Add(new MinigameManager.Minigame { ID = "pinata", GamePanel = pinata.GetComponent<UIPanel>() });

		// Header runs first as an argument and creates the currency header root; Menus stores its
		// transform and pm on a new MenuManager root.
		MenuManager mm = InitScene.Menus(pm, Header().transform);
		// BottomMenu is set after Menus returns, and still before End activates the manager.
		mm.BottomMenu = Add<BottomMenu>("[BottomMenu]", null).transform;
		LantabexStartup startup = Add<LantabexStartup>("[LantabexStartup]", null);
		startup.mm = mm;
		// Cam's default tag leaves this second camera "Untagged", so only the first carries the
		// MainCamera tag.
		startup.SnapshotCam = Cam("Snapshot Camera");
		Footer(pm, tracker);
		// Shared with the sign-up scene; the dialogs are parked at NIRVANA until a script brings
		// them in.
		InitScene.Dialogs();
		Craft();
		Pets();
		OutOfBeanz();
		Beanz();
		Debugging();
		// End activates each root still listed, skipping the prefab root; roots passed to Hidden,
		// such as the Craft, Pets, Out of Beanz and Debug panels, were taken off the list and so
		// stay inactive.
		End();
	}

	/// <summary>
	/// Builds the craft menu as two roots: the CraftMenu object, which End activates, and its
	/// panel, which Hidden keeps off. The three arrays are sized 5 and filled in step: slot i holds
	/// button "[Button] Item i+1" (i = 0 gives "Item 1") with its Name and Price labels as
	/// children.
	/// </summary>
	static void Craft() {
		CraftMenu craft = Add<CraftMenu>("[CraftMenu]", null);
		craft.panel = Panel("[Panel] Craft", null, null);
		Hidden(craft.panel.gameObject);
		craft.TitleText = Label("Title", craft.panel.transform);
		craft.ItemButtons = new UIButton[5];
		craft.ItemNames = new UILabel[5];
		craft.ItemPrices = new UILabel[5];
		for (int i = 0; i < 5; i++) {
			// No text is passed, so the button gets no "Label" child; its Name and Price labels
			// are added separately.
			craft.ItemButtons[i] = Button<UIButton>("[Button] Item " + (i + 1), craft.panel.transform);
			craft.ItemNames[i] = Label("Name", craft.ItemButtons[i].transform);
			craft.ItemPrices[i] = Label("Price", craft.ItemButtons[i].transform);
		}
		// With text given, Button adds a "Label" child reading "Close".
		craft.CloseButton = Button("[Button] Close Craft", craft.panel.transform, "Close");
	}

	static CurrencyHeader Header() {
		// UIPanel is added through the type list before CurrencyHeader, so both sit on one root
		// object.
		CurrencyHeader h = Add<CurrencyHeader>("[CurrencyHeader]", null, typeof(UIPanel));
		// Both counters start at "0" until a script updates them.
		h.TextBeanz = Label("Beanz", h.transform, "0");
		h.TextZoom = Label("Gold", h.transform, "0");
		h.BeanzEmitter = Particles("BeanzEmitter", h.transform);
		h.GoldEmitter = Particles("GoldEmitter", h.transform);
		return h;
	}

	static UITransitionPanel MapPanel(Transform pm) {
		// Panel adds UITransitionPanel, then Map, and a "Title" label reading "Map"; Map is
		// fetched back from the same object.
		UITransitionPanel panel = Panel("[Panel] Map", pm, "Map", typeof(Map));
		Map map = panel.GetComponent<Map>();
		map.scroller = Add<UIScrollList>("Houses", panel.transform);
		map.moon = Pic("Moon", panel.transform).transform;
		// The map item sits under the inactive prefab root, so its own scripts never wake; Map
		// only gets its GameObject as a template.
		MapItem item = Prefab("[MapItem]", typeof(MapItem)).GetComponent<MapItem>();
		item.houseImage = Add<UITexture>("House", item.transform);
		item.houseButton = Button<UIButton>("[Button] House", item.transform);
		item.UnlockedClip = Clip("UnlockedClip");
		item.LockedClip = Clip("LockedClip");
		item.houseButton.gameObject.AddComponent<PlayButtonSound>();
		item.houseButton.gameObject.AddComponent<UIDragPanelContents>();
		item.houseButton.gameObject.AddComponent<UIButtonScale>();
		item.nameplate = Pic("Nameplate", item.transform).transform;
		item.lockChain = Pic("Lock", item.transform);
		item.houseName = Label("Name", item.transform);
		// The material is made here in code, from the shader found by name.
		item.HouseMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		map.mapItemPrefab = item.gameObject;
		return panel;
	}

	/// <summary>
	/// Builds the untitled inside-house panel plus the templates FloorMenu clones: progress label,
	/// bean arrow, shadow, pet and floor, all under the prefab root.
	/// </summary>
	static void House(Transform pm) {
		UITransitionPanel panel = Panel("[Panel] Inside House", pm, null, typeof(ZwonkHitTest), typeof(FloorMenu));
		FloorMenu fm = panel.GetComponent<FloorMenu>();
		fm.btnHome = Button("[Button] Home", panel.transform, "Map");
		fm.btnPinata = Button("[Button] Pinata", panel.transform, "Pinatas");
		fm.PlinthSound = Clip("PlinthSound");
		fm.scrollList = Add<UIScrollList>("Floors", panel.transform);
		fm.HouseBorder = Pic("HouseBorder", panel.transform).transform;
		fm.particleSys = Particles("Particles", panel.transform);
		fm.propSubmenu = Add<PropSubmenu>("[PropSubmenu]", panel.transform, typeof(UIPanel));
		fm.propSubmenu.mutateBtn = Button("[Button] Mutate", fm.propSubmenu.transform, "Mutate");
		// The submenu has a parent, so Hidden only deactivates it; the root list never held it,
		// and End leaves it off.
		Hidden(fm.propSubmenu.gameObject);
		fm.ItemTextPrefab = Add<UILabel>("[Progress]", Prefabs);
		fm.BeanArrowPrefab = BeanArrow("BeanArrow", Prefabs).transform;
		fm.ShadowPrefab = Prefab("[Shadow]", typeof(UISprite));
		// The pet template gets its own bean arrow as a child, separate from the BeanArrowPrefab
		// above.
		Pet pet = Add<Pet>("[Pet]", Prefabs, typeof(UITexture), typeof(BoxCollider));
		pet.Arrow = BeanArrow("BeanArrow", pet.transform);
		fm.PetPrefab = pet.transform;
		fm.FloorPrefab = Floor().gameObject;
	}

	/// <summary>
	/// The parent decides the role: under the prefab root the arrow is a template, under the pet it
	/// is part of the pet.
	/// </summary>
	static BeanArrow BeanArrow(string name, Transform parent) {
		BeanArrow arrow = Add<BeanArrow>(name, parent, typeof(BoxCollider));
		arrow.Arrow = Pic("Arrow", arrow.transform);
		arrow.SingleBean = Pic("Bean", arrow.transform);
		// The three extra beans are held in name order, Bean1 to Bean3.
		arrow.ExtraBeanz = new UISprite[] { Pic("Bean1", arrow.transform), Pic("Bean2", arrow.transform), Pic("Bean3", arrow.transform) };
		return arrow;
	}

	static FloorRenderer Floor() {
		// Floor template; the Room child is given a reference back to its FloorRenderer, so floor
		// and room point to each other.
		FloorRenderer floor = Prefab("[Floor]", typeof(FloorRenderer)).GetComponent<FloorRenderer>();
		floor.MyRenderer = Add<UITexture>("Background", floor.transform);
		Room room = floor.FloorRoom = Add<Room>("Room", floor.transform);
		room.Floor = floor;
		room.TenantEditAnchor = Go("TenantEditAnchor", floor.transform).transform;
		room.Nameplate = Pic("Nameplate", floor.transform);
		room.MonsterName = Label("MonsterName", floor.transform);
		// UIButton and BoxCollider are added before CharacterBeanzHarvest, so characterBox picks
		// up the button on the same object.
		CharacterBeanzHarvest counter = room.BeanzCounter = Add<CharacterBeanzHarvest>("[Button] Monster", floor.transform, typeof(UIButton), typeof(BoxCollider));
		counter.characterBox = counter.GetComponent<UIButton>();
		counter.beanzInfo = Add<CharacterBeanzRenderer>("BeanzInfo", counter.transform);
		counter.beanzInfo.Time = Label("Time", counter.beanzInfo.transform);
		counter.beanzInfo.Background = Pic("Background", counter.beanzInfo.transform);
		// Four jars, named "[BodyJar] 1" to "[BodyJar] 4", are appended to BodyJarList in that
		// order.
		for (int i = 1; i <= 4; i++) {
			BodyJar jar = Add<BodyJar>("[BodyJar] " + i, floor.transform);
			jar.Platform = Pic("Platform", jar.transform);
			jar.GlassGlobe = Pic("Globe", jar.transform);
			jar.ItemImage = Add<UISprite>("Item", jar.transform, typeof(BoxCollider), typeof(UIDragPanelContents));
			jar.Glow = Pic("Glow", jar.transform);
			jar.Progress = Label("Progress", jar.transform);
			floor.BodyJarList.Add(jar);
		}
		return floor;
	}

	/// <summary>
	/// One panel carries both PinataMenu and SmashPinataMenu: the first half wires the collection
	/// browser and the pinata page templates, the second the smash physics and the result panel.
	/// The menu is returned so Build can hook its shelf button and register the minigame.
	/// </summary>
	static PinataMenu PinataGame(Transform pm) {
		UITransitionPanel panel = Panel("[Panel] Smash Pinata", pm, null, typeof(PinataMenu), typeof(SmashPinataMenu));
		PinataMenu menu = panel.GetComponent<PinataMenu>();
		UITransitionPanel collection = menu.CollectionPanel = Panel("[Panel] Pinata Collection", panel.transform, "Pinatas");
		collection.deactivateAllOnDismiss = false;   // its pages keep loading their pictures while a pinata is smashed
		menu.BuyPinatasButton = Button("[Button] Pinata Shelf", collection.transform, "Pinata Shelf");
		menu.PinataScrollList = Add<UIScrollList>("Pages", collection.transform);
		menu.LeftArrow = Button("[Button] Pinata Left", collection.transform, "<");
		menu.RightArrow = Button("[Button] Pinata Right", collection.transform, ">");
		menu.GroupText = Label("Group", collection.transform);
		menu.CloseButton = Button("[Button] Close Pinata", panel.transform, "Close");

		// The pinata template is referenced by the page template, which starts with an empty
		// Pinatas list and its Grid child.
		PinataObject pinata = Prefab("[Pinata]", typeof(PinataObject)).GetComponent<PinataObject>();
		pinata.PriceText = Label("Price", pinata.transform);
		pinata.BuyButton = Button<UIButton>("[Button] Buy", pinata.transform);
		pinata.PriceTag = Toggle("PriceTag", pinata.transform);
		pinata.PinataIconAnchor = Go("Icon", pinata.transform).transform;
		pinata.LoadingSpinner = Pic("Loading", pinata.transform);
		pinata.Background = Pic("Background", pinata.transform);
		pinata.CountBG = Pic("CountBG", pinata.transform);
		pinata.CountText = Label("Count", pinata.transform);
		pinata.SmashText = Label("Smash", pinata.transform);
		PinataCollection page = Prefab("[PinataPage]", typeof(PinataCollection)).GetComponent<PinataCollection>();
		page.PinataPrefab = pinata;
		page.Pinatas = new List<PinataObject>();
		page.Grid = Add<UIGrid>("Grid", page.transform);
		menu.PinataPagePrefab = page;

		SmashPinataMenu smash = panel.GetComponent<SmashPinataMenu>();
		// The rope's target is the Object child, which has its own Rigidbody and carries the
		// GemSpill particles.
		GameObject physics = smash.physicsSystem = Go("[Physics]", panel.transform, typeof(Rigidbody), typeof(RopeScript));
		Transform obj = Go("Object", physics.transform, typeof(Rigidbody)).transform;
		Particles("GemSpill", obj);
		physics.GetComponent<RopeScript>().target = obj;
		smash.Emitter = Particles("[Emitter]", Prefabs);
		// The result panel's animation is on its parent, so it plays while the panel comes in (its event shows OK).
		smash.PanelAnimation = Anim("ResultAnimation", panel.transform);
		UITransitionPanel result = smash.ResultPanel = Panel("[Panel] Pinata Result", smash.PanelAnimation.transform, null);
		smash.pinataHit = Clip("pinataHit");
		smash.pinataBurst = Clip("pinataBurst");
		// Both gem fall fields share one clip object.
		smash.gemFall1 = smash.gemFall2 = Clip("gemFall");
		smash.success = Clip("success");
		smash.WinOnlyAnchor = Go("WinOnly", result.transform).transform;
		smash.wonItem = Add<UITexture>("Item", smash.WinOnlyAnchor);
		smash.CurrencyIcon = Toggle("CurrencyIcon", result.transform);
		smash.resultText = Add<TextMesh>("Result", result.transform);
		smash.currencyAmount = Label("Amount", result.transform);
		smash.PanelButtonOK = Button("[Button] Pinata OK", result.transform, "OK");
		smash.PanelButtonShowMe = Button("[Button] Show Me", result.transform, "Show me");
		// A child, so Hidden only deactivates the result panel until a script shows it.
		Hidden(result.gameObject);
		return menu;
	}

	static void Shelf(Transform pm) {
		// This name is the one Build's shelf button passes to BringIn; BaseMenu is added alongside
		// to hold the close button.
		UITransitionPanel panel = Panel("[Panel] Buy Pinatas", pm, "Pinata Shelf", typeof(BuyPinataMenu), typeof(BaseMenu));
		BuyPinataMenu shelf = panel.GetComponent<BuyPinataMenu>();
		panel.GetComponent<BaseMenu>().closeButton = Button("[Button] Close Shelf", panel.transform, "Close").gameObject;
		PinataRenderer pinata = Prefab("[Pinata]", typeof(PinataRenderer)).GetComponent<PinataRenderer>();
		pinata.TitleText = Label("Title", pinata.transform);
		shelf.PinataPrefab = pinata.transform;
		shelf.PinataScrollList = Add<UIScrollList>("Pinatas", panel.transform);
		shelf.TextAmount = Add<LabelStroke>("Amount", panel.transform);
		shelf.ButtonBuy = Button("[Button] Buy Pinata", panel.transform, "Buy");
		shelf.ButtonGift = Button("[Button] Gift Pinata", panel.transform, "Gift");
		BottomTabBar dots = Prefab("[TabBar]", typeof(BottomTabBar)).GetComponent<BottomTabBar>();
		dots.TabPrefab = Pic("Tab", dots.transform);
		shelf.TabBar = dots;
		// States go in index order, "Beanz" first and "Zoom" second; Toggle adds no collider,
		// hence the next line.
		shelf.ToggleCurrency = Toggle("[Toggle] Currency", panel.transform, "Beanz", "Zoom");
		shelf.ToggleCurrency.gameObject.AddComponent<BoxCollider>();
		shelf.TabBarTop = Add<TopTabbar>("Aisles", panel.transform);
		// An empty string is not null, so the tab template still gets a "Label" child, with no
		// text.
		shelf.TabBarTop.TabPrefab = Button<UIButton>("[Tab]", Prefabs, "");
		shelf.ZwagBox = Add<PinataZwagBox>("ZwagBox", panel.transform);
		shelf.ZwagBox.PriceText = Label("Price", shelf.ZwagBox.transform);
		// The Buy click calls BuyPinata on the shelf captured here.
		UIEventListener.Get(shelf.ButtonBuy.gameObject).onClick += delegate(GameObject go) { shelf.BuyPinata(); };
	}

	static void Options(Transform pm) {
		UITransitionPanel panel = Panel("[Panel] Options", pm, "Options", typeof(OptionsMenu));
		OptionsMenu o = panel.GetComponent<OptionsMenu>();
		o.musicToggle = Checkbox("[Checkbox] Music", panel.transform, "Music");
		o.sfxToggle = Checkbox("[Checkbox] Sound", panel.transform, "Sound");
		o.reset = Button("[Button] Reset Account", panel.transform, "Reset Account");
		o.closeButton = Button("[Button] Close Options", panel.transform, "Close").gameObject;
		// ResetBackground and collide point to the same collider object.
		o.ResetBackground = o.collide = Go("ResetBackground", panel.transform, typeof(BoxCollider));
		// No clip names are passed, so the reset dialog gets only Anim's default clip.
		o.resetDialog = Anim("[ResetDialog]", panel.transform);
		o.confirmReset = Button("[Button] Confirm Reset", o.resetDialog.transform, "Reset");
		o.cancelReset = Button("[Button] Cancel Reset", o.resetDialog.transform, "Cancel");
	}

	static void Help(Transform pm) {
		UITransitionPanel panel = Panel("[Panel] Help", pm, "Help", typeof(HelpMenu));
		// Fixed help text; HelpMenu keeps no reference to this label.
		Label("Text", panel.transform, "Track your blood glucose and build your monster house!");
		HelpMenu help = panel.GetComponent<HelpMenu>();
		help.closeButton = Button("[Button] Close Help", panel.transform, "Close").gameObject;
		help.collide = Go("Collide", panel.transform, typeof(BoxCollider));
	}

	/// <summary>
	/// Names are joined from the prefix: with prefix "Logs" and left "CloseButton" the bar is
	/// "LogsTitleBar" and its left button "LogsCloseButton". Neither button gets a label; each
	/// holds an "Icon" sprite child.
	/// </summary>
	static LogScreenTitle TitleBar(string prefix, string left, string right, Transform parent) {
		LogScreenTitle bar = Add<LogScreenTitle>(prefix + "TitleBar", parent);
		bar.BG = Pic("BG", bar.transform);
		bar.Title = Label("Title", bar.transform);
		bar.TopLeftButton = Button<UIButton>(prefix + left, bar.transform);
		bar.TopLeftButtonIcon = Pic("Icon", bar.TopLeftButton.transform);
		bar.TopRightButton = Button<UIButton>(prefix + right, bar.transform);
		bar.TopRightButtonIcon = Pic("Icon", bar.TopRightButton.transform);
		return bar;
	}

	/// <summary>
	/// Fills the tracker manager with two panels, Entry hidden and Logs visible, and gives each the
	/// manager. Then the log table templates are built, and two more roots are added for the row
	/// pool and the meal picker.
	/// </summary>
	static void Tracker(UIPanelManager tracker) {
		UITransitionPanel panel = Panel("[Panel] Entry", tracker.transform, null, typeof(Entry));
		Hidden(panel.gameObject);
		Entry entry = panel.GetComponent<Entry>();
		entry.PanelManager = tracker;
		// The buttons become "EntryLeftButton" and "EntryRightButton".
		entry.TitleBar = TitleBar("Entry", "LeftButton", "RightButton", panel.transform);
		GlucoseField glucose = Add<GlucoseField>("Glucose", panel.transform);
		glucose.Input = TextInput("GlucoseInput", glucose.transform);
		glucose.Title = Label("GlucoseTitle", glucose.transform);
		glucose.BG = Toggle("GlucoseBG", glucose.transform);
		glucose.Units = Label("Units", glucose.transform);
		glucose.Icon = Pic("Icon", glucose.transform);
		entry.Glucose = glucose;
		MealTagField meal = entry.MealTime = Add<MealTagField>("MealTime", panel.transform, typeof(BoxCollider));
		meal.Selection = Label("Selection", meal.transform);
		meal.Icon = Pic("Icon", meal.transform);
		meal.Button = Toggle("MealTimeBG", meal.transform);
		entry.Time = Add<TimeField>("Time", panel.transform);
		entry.Time.Input = TextInput("TimeInput", entry.Time.transform);
		entry.Note = Add<NoteField>("Note", panel.transform);
		entry.Note.Input = TextInput("NoteInput", entry.Note.transform);
		GenericButton action = entry.ActionButton = Button<GenericButton>("ActionButton", panel.transform);
		action.Label = Label("Label", action.transform);
		action.Background = Pic("Background", action.transform);

		panel = Panel("[Panel] Logs", tracker.transform, null, typeof(Logs));
		Logs logs = panel.GetComponent<Logs>();
		logs.PanelManager = tracker;
		logs.ScrollList = Add<UIScrollList>("ScrollList", panel.transform);
		logs.TitleBar = TitleBar("Logs", "CloseButton", "RightButton", panel.transform);
		// The right button is a child, so Hidden just deactivates it and it stays off after End.
		Hidden(logs.TitleBar.TopRightButton.gameObject);
		logs.CurrentMonth = Label("CurrentMonth", panel.transform);
		logs.LeftMonthButton = Button("PrevMonth", panel.transform, "<");
		logs.RightMonthButton = Button("NextMonth", panel.transform, ">");
		// One divider template serves both the header and the table.
		GameObject divider = Prefab("Divider", typeof(UISprite)).gameObject;
		LogsHeader header = Add<LogsHeader>("LogsHeader", panel.transform);
		header.HeaderContainer = Go("HeaderContainer", header.transform);
		HeaderItem item = Prefab("HeaderItem", typeof(HeaderItem)).GetComponent<HeaderItem>();
		item.Label = Label("Label", item.transform);
		header.HeaderItemPrefab = item.gameObject;
		header.DividerPrefab = divider;
		LogTable table = Prefab("LogTable", typeof(LogTable)).GetComponent<LogTable>();
		table.Grid = Add<OrderedGrid>("Grid", table.transform);
		// The table's grid is set to vertical; the row grid in LogRowPrefab keeps its default.
		table.Grid.arrangement = OrderedGrid.Arrangement.Vertical;
		table.FutureEntry = Label("FutureEntry", table.transform);
		table.FutureEntry.gameObject.AddComponent<UIAnchor>();
		WeekCaption week = Prefab("WeekCaption", typeof(WeekCaption)).GetComponent<WeekCaption>();
		week.Week = Label("Week", week.transform);
		week.BG = Pic("BG", week.transform);
		table.WeekCaptionPrefab = week.gameObject;
		// The row template and its cell and caption templates come from LogRowPrefab.
		table.LogRowPrefab = LogRowPrefab();
		table.DividerPrefab = divider;
		logs.LogTablePrefab = table.gameObject;

		ObjectPool pool = Add<ObjectPool>("ObjectPool", null);
		// The pool is given the same row template the table uses, as its only prefab.
		pool.objectPrefabs = new GameObject[] { table.LogRowPrefab };
		MealPicker picker = Add<MealPicker>("MealPicker", null);
		picker.Picker = Go("[Panel] Meal Picker", picker.transform, typeof(UIPanel));
		// The option template has only a BoxCollider and the label added next.
		picker.OptionPrefab = Prefab("MealOption", typeof(BoxCollider)).gameObject;
		Label("Label", picker.OptionPrefab.transform);
	}

	/// <summary>
	/// The row, cell and day caption templates are separate objects under the prefab root; the row
	/// only stores references to the other two, not children.
	/// </summary>
	static GameObject LogRowPrefab() {
		LogRow row = Prefab("LogRow", typeof(LogRow)).GetComponent<LogRow>();
		row.BG = Pic("BG", row.transform);
		row.Grid = Add<OrderedGrid>("Grid", row.transform);
		DataCell cell = Prefab("DataCell", typeof(DataCell), typeof(BoxCollider)).GetComponent<DataCell>();
		cell.Label = Label("Label", cell.transform);
		row.DataCellPrefab = cell.gameObject;
		DayCaption day = Prefab("DayCaption", typeof(DayCaption)).GetComponent<DayCaption>();
		day.Label = Label("Label", day.transform);
		row.DayCaptionPrefab = day.gameObject;
		return row.gameObject;
	}

	/// <summary>
	/// PanelManager and GamePanelManager both get the game manager; the tracker manager goes in its
	/// own field.
	/// </summary>
	static void Footer(UIPanelManager pm, UIPanelManager tracker) {
		FooterMenu f = Add<FooterMenu>("[Footer]", null, typeof(UIPanel));
		f.PanelManager = f.GamePanelManager = pm;
		f.TrackerPanelManager = tracker;
		f.menuButton = Button("[Button] Menu", f.transform, "Menu");
		f.blackBG = Add<BoxCollider>("BlackBG", f.transform);
		f.footerMenu = Panel("[Panel] Footer Menu", f.transform, null);
		f.versionText = Label("Version", f.footerMenu.transform);
		// Four buttons in array order; for i = 1 the object is "[Button] Options" with label
		// "Options", and LabelOf finds that "Label" child to fill text.
		string[] names = { "Tracker", "Options", "Logs", "Help" };
		f.buttons = new FooterMenu.FooterButton[names.Length];
		for (int i = 0; i < names.Length; i++) {
			UIButton b = Button("[Button] " + names[i], f.footerMenu.transform, names[i]);
			f.buttons[i] = new FooterMenu.FooterButton { button = b, text = LabelOf(b) };
		}
	}

	/// <summary>
	/// The pets panel is a hidden root, while PetSystem is an active root holding it. The buy popup
	/// is a plain UIPanel child moved to NIRVANA; the collection submenu is hidden, with four pet
	/// slots and three templates.
	/// </summary>
	static void Pets() {
		UITransitionPanel panel = Panel("[Panel] Pets", null, "Pets");
		Hidden(panel.gameObject);
		PetSystem ps = Add<PetSystem>("[PetSystem]", null);
		ps.panel = panel;
		ps.CloseButton = Button("[Button] Close Pets", panel.transform, "Close");
		ps.ScreenInSound = Clip("ScreenInSound");
		UIPanel popup = Panel<UIPanel>("[Panel] Buy Pet", panel.transform, "Buy this pet?");
		// Setting the world position after Go zeroed the local one moves the popup away from the
		// panel.
		popup.transform.position = BelvaviaUtil.NIRVANA;
		ps.Popup = popup.transform;
		ps.PetSprite = Add<UITexture>("Pet", popup.transform);
		ps.PetCost = Label("Cost", popup.transform);
		ps.PetEarn = Label("Earn", popup.transform);
		ps.ConfirmButton = Button("[Button] Confirm Pet", popup.transform, "Buy");
		ps.CancelButton = Button("[Button] Cancel Pet", popup.transform, "Cancel");

		UITransitionPanel sub = ps.PetSubMenu = Panel("[Panel] Pet Collection", panel.transform, null, typeof(PetCollection));
		Hidden(sub.gameObject);
		PetCollection pc = sub.GetComponent<PetCollection>();
		pc.Group = Go("Group", sub.transform).transform;
		pc.ArrowLeft = Button("[Button] Pets Left", sub.transform, "<");
		pc.ArrowRight = Button("[Button] Pets Right", sub.transform, ">");
		pc.PetButtons = new List<GameObject>();
		// Slots "[Button] Pet 1" to "[Button] Pet 4", each only a collider.
		for (int i = 1; i <= 4; i++) pc.PetButtons.Add(Go("[Button] Pet " + i, sub.transform, typeof(BoxCollider)));
		BuyButton buy = Prefab("[BuyButton]", typeof(BuyButton)).GetComponent<BuyButton>();
		buy.ButtonText = Label("Text", buy.transform);
		buy.BeanzIcon = Toggle("BeanzIcon", buy.transform);
		buy.Button = Add<UIButton>("Button", buy.transform);
		pc.BuyButtonPrefab = buy;
		PetWindow window = Prefab("[PetWindow]", typeof(PetWindow)).GetComponent<PetWindow>();
		window.NestSprite = Pic("Nest", window.transform);
		window.PetIcon = Add<UITexture>("Icon", window.transform);
		pc.PetBackgroundPrefab = window;
		PetInfo info = Prefab("[PetInfo]", typeof(PetInfo)).GetComponent<PetInfo>();
		info.IconGold = Pic("Gold", info.transform);
		info.TextGold = Label("Text", info.transform);
		pc.PetInfoPrefab = info;
	}

	/// <summary>
	/// The dialog object is an active root, its panel a hidden root until shown; the text is fixed.
	/// </summary>
	static void OutOfBeanz() {
		OutOfBeanzDialog ob = Add<OutOfBeanzDialog>("[OutOfBeanz]", null);
		ob.panel = Panel("[Panel] Out Of Beanz", null, "Out of Beanz!");
		Hidden(ob.panel.gameObject);
		Label("Text", ob.panel.transform, "You need more beanz. Win some in the pinata game!");
		ob.close = Button("[Button] Close Out Of Beanz", ob.panel.transform, "Close");
		ob.pinata = Button("[Button] Play Pinata", ob.panel.transform, "Pinata Game");
		ob.Clip = Clip("OutOfBeanz");
	}

	static void Beanz() {
		// The bean template has sprite, collider and button, and no label.
		BeanzInteractiveHarvest bih = Add<BeanzInteractiveHarvest>("[BeanzInteractiveHarvest]", null);
		bih.beanzPrefab = Prefab("[Bean]", typeof(UISprite), typeof(BoxCollider), typeof(UIButton));
		BeanzHarvestAnimation bha = Add<BeanzHarvestAnimation>("[BeanzHarvestAnimation]", null);
		bha.beanz = new Transform[5];
		// Five sprites named Bean0 to Bean4, stored in the same index order.
		for (int i = 0; i < bha.beanz.Length; i++) bha.beanz[i] = Pic("Bean" + i, bha.transform).transform;
	}

	/// <summary>
	/// Builds three debug roots: the debug tool with a hidden panel and a list item template, the
	/// menu holder with two AyMenu children, and the overlay manager with its own child panel
	/// manager.
	/// </summary>
	static void Debugging() {
		LantabexDebugTool tool = Add<LantabexDebugTool>("[LantabexDebugTool]", null);
		tool.debugMenu = Panel("[Panel] Debug", null, "Debug");
		Hidden(tool.debugMenu.gameObject);
		Button("[Button] Close", tool.debugMenu.transform, "Close");
		tool.debugScroller = Add<UIScrollList>("List", tool.debugMenu.transform);
		// No types, so the item template is a bare object; each side gets a button named "[Button]
		// left" or "[Button] right" with a "[Text] Name" label.
		Transform item = Prefab("[DebugItem]");
		foreach (string side in new[] { "left", "right" })
			Label("[Text] Name", Button<UIButton>("[Button] " + side, item).transform);
		tool.debugListItemPrefab = item.gameObject;

		DebugMenu dm = Add<DebugMenu>("[DebugMenu]", null);
		dm.menus.Add(Add<AyMenu>("[AyMenu] Debug", dm.transform));
		dm.menus.Add(Add<AyMenu>("[AyMenu] Admin", dm.transform));
		// Index 1 is the Admin menu, added second; the Debug menu keeps its default type.
		dm.menus[1].type = AyMenu.MenuType.ADMIN;

		OverlayManager om = Add<OverlayManager>("[OverlayManager]", null);
		// The manager is a child of om, so it comes on with om at End.
		om.panelManager = Manager("[PanelManager] Overlay", om.transform);
		om.blackBG = Go("BlackBG", om.transform);
	}
}
