// The run's end (RunEnd): its rooms (the merchant, the evil portal's challenge room, World2's fight
// and boss), the smuggler who stands in the merchant room (her shop is the universal merchant of
// every room's UI), and the Calamity menu's widgets in every room's UI.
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
        BuildCalamityMenu(ui);
        ui.hUD.calamityProgression = Text("CalamityProgression", ui.hUD.transform); // the run's Calamity level on the HUD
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
