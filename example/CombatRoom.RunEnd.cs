// The run's end (RunEnd): its rooms (the merchant, the evil portal's challenge room, World2's fight
// and boss), the merchant that stands in the merchant room, and what the UI holds for it: the
// universal merchant's panel and the Calamity menu's widgets.
using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class CombatRoom
{
    public static readonly Vector2Int MerchantPos = new Vector2Int(3, 4), MerchantStep = new Vector2Int(3, 3);

    // A room with nothing to clear: its quest is done as the board starts (InitQuest), so its portals open.
    public static RoomSpec MerchantRoom() => new RoomSpec
    {
        scene = GameData.MerchantLevel, enableFight = false, quest = GameData.nothingToClear, heroPos = new Vector2Int(3, 1),
        extras = h => BuildMerchant(MerchantPos),
    };

    public static RoomSpec ChallengeRoom() => new RoomSpec
    {
        scene = GameData.ChallengeLevel,
        enemies = { ("Gunner", GameData.gunner, new Vector2Int(4, 3)), ("Brute", GameData.brute, new Vector2Int(2, 4)) },
    };

    public static RoomSpec W2FightRoom() => new RoomSpec
    {
        scene = GameData.W2FightLevel,
        enemies = { ("Warden", GameData.warden, new Vector2Int(4, 4)) },
    };

    public static RoomSpec W2BossRoom() => new RoomSpec
    {
        scene = GameData.W2BossLevel,
        enemies = { ("Warden", GameData.warden, new Vector2Int(3, 4)), ("Brute", GameData.brute, new Vector2Int(5, 2)) },
    };

    // The smuggler: stepping on the tile in front of her talks to her; her OnInteract opens the in-run shop.
    static void BuildMerchant(Vector2Int pos)
    {
        var root = Root("Smuggler");
        root.transform.position = new Vector3(pos.x, 0, pos.y);
        var opener = root.AddComponent<UniversalMerchantOpener>();
        opener.inrunData = GameData.inrunMerchant;
        var npc = root.AddComponent<NPC>();
        npc.id = "Smuggler";
        npc.noBox = true;
        npc.OnInteract.AddListener(opener.OpenInrun);
        var trigger = Child("Trigger", root.transform, new Vector3(MerchantStep.x - pos.x, 0, MerchantStep.y - pos.y)).gameObject.AddComponent<EventTrigger>();
        trigger.triggerOnce = false;
        trigger.OnTrigger.AddListener(npc.UIInteract);
    }

    static partial void AddRunEndUI(UIManager ui)
    {
        ui.universalMerchant ??= BuildUniversalMerchant(ui.transform);
        ui.inRunMerchant = Hidden("InRunMerchant", ui.transform).AddComponent<InRunMerchant>(); // the legacy shop, closed; stat powers reload its prices
        BuildCalamityMenu(ui);
        ui.hUD.calamityProgression = Text("CalamityProgression", ui.hUD.transform); // the run's Calamity level on the HUD
        if (ui.hUD.powerIconPrefab != null) return;
        var icon = ui.hUD.powerIconPrefab = Prefab("PowerIcon").AddComponent<PowerIcon>(); // the HUD's icon of a power the run holds
        icon.image = icon.gameObject.AddComponent<Image>();
        icon.selectable = icon.gameObject.AddComponent<Button>();
        icon.backgroundImage = Child("Background", icon.transform).gameObject.AddComponent<Image>();
        icon.outline = Child("Outline", icon.transform).gameObject.AddComponent<Image>();
        icon.text = Text("Text", icon.transform);
    }

    public static UniversalMerchant BuildUniversalMerchant(Transform parent)
    {
        var m = Child("UniversalMerchant", parent).gameObject.AddComponent<UniversalMerchant>();
        m.defaultData = GameData.merchantDefaults;
        var panel = Hidden("Panel", m.transform);
        m.uiPanel = panel.AddComponent<UIPanel>();
        m.uiPanel.inputLayer = InputManager.Layer.Merchant;
        m.uiPanel.canvasGroup = panel.AddComponent<CanvasGroup>();
        m.title = Text("Title", panel.transform);
        m.categoryHolder = Child("Categories", panel.transform);
        m.closeUpPanel = Child("CloseUp", panel.transform).gameObject;
        var c = m.closeUpPanel.transform;
        m.closeUpIcon = Child("Icon", c).gameObject.AddComponent<Image>();
        m.closeUpTitle = Text("Title", c);
        m.closeUpSubtitle = Text("Subtitle", c);
        m.closeUpSeparator = Child("Separator", c).gameObject.AddComponent<Image>();
        m.closeUpDescription = Text("Description", c);
        var category = Prefab("MerchantCategory").AddComponent<UniversalMerchantCategory>();
        category.titleText = Text("Title", category.transform);
        category.itemHolder = Child("Items", category.transform).gameObject.AddComponent<GridLayoutGroup>();
        m.categoryPrefab = category;
        return m;
    }

    // The Calamity menu (UIPrompt layer): the slider sets the level, Play validates it.
    static void BuildCalamityMenu(UIManager ui)
    {
        ui.ascensionMenu = Hidden("CalamityMenu", ui.transform);
        var t = ui.ascensionMenu.transform;
        ui.ascensionCanvasGroup = ui.ascensionMenu.AddComponent<CanvasGroup>();
        ui.ascensionSlider = Child("Slider", t).gameObject.AddComponent<Slider>();
        ui.ascensionSlider.wholeNumbers = true;
        ui.ascensionSlider.onValueChanged.AddListener(ui.ChangeAscensionSliderValue);
        ui.ascensionTitle = Text("Title", t);
        ui.ascensionNumber = Text("Number", t);
        ui.ascensionDescription = Text("Description", t);
        ui.ascensionFX = Child("FX", t).gameObject.AddComponent<Image>();
        ui.ascensionPlayButton = Button("Play", t, ui.ValidateAscension);
    }
}
