// What every room holds for the first run's jobs: the reward spawner by the portals, the board's
// pickup holders, the defeat wired to the post-run recap; and in the room's UI the powers menu (three
// cards, reroll and skip), the tutorial box and the post-run recap.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class CombatRoom
{
    static partial void AddFirstRun(Handles h)
    {
        Spawner(h);
        var bt = h.board.transform;
        h.board.interactiblesHolder = Child("Interactibles", bt);
        h.board.coinsHolder = Child("Coins", bt);
        h.board.coinFXPrefab = Prefab("CoinFX");
        h.level.OnDefeat.AddListener(() => Managers.UI.ShowPostRunRecap(false));
    }

    // The room's reward spawner, by the portals (built with the room, or first by the room's extras),
    // with the light ball that flies each reward out and the landing effect.
    public static RewardSpawner Spawner(Handles h)
    {
        var spawner = h.portals.rewardSpawner ??= Child("RewardSpawner", h.portals.transform, new Vector3(3, 0, 4)).gameObject.AddComponent<RewardSpawner>();
        if (spawner.lightBallFX != null) return spawner;
        spawner.lightBallFX = Prefab("LightBallFX");
        Child("Ball", spawner.lightBallFX.transform);
        spawner.rewardLandingFX = Prefab("RewardLandingFX");
        return spawner;
    }

    static partial void AddFirstRunUI(UIManager ui)
    {
        var t = ui.transform;
        ui.NPCUIHolder = Child("NPCUI", t);

        // The powers menu, closed: as it first opens, its cards wake and hide until it fills them.
        ui.powers = Hidden("Powers", t);
        ui.powersCanvasGroup = ui.powers.AddComponent<CanvasGroup>();
        ui.powersSelectTitle = Text("Title", ui.powers.transform);
        ui.powerCards = new List<PowerCard>();
        for (int i = 0; i < 3; i++) ui.powerCards.Add(BuildPowerCard(Child("Slot" + i, ui.powers.transform)));
        ui.powerBottomButtons = Child("BottomButtons", ui.powers.transform).gameObject;
        ui.rerollButton = BuildPowerMenuButton("Reroll", ui.powerBottomButtons.transform, "Reroll ({0} left)", () => Managers.L.RerollPowers());
        ui.skipButton = BuildPowerMenuButton("Skip", ui.powerBottomButtons.transform, "Skip (+{0} coins)", () => Managers.L.SkipPower());

        var box = ui.tutorialBox = Child("TutorialBox", t).gameObject.AddComponent<TutorialBox>();
        box.holder = Hidden("Holder", box.transform);
        box.holder.AddComponent<CanvasGroup>();
        box.description = Text("Description", box.holder.transform);
        box.videoPlayer = box.holder.AddComponent<UnityEngine.Video.VideoPlayer>();
        box.okButton = Button("OK", box.holder.transform, box.Close).gameObject;

        var recap = ui.postRunRecap = Child("PostRunRecap", t).gameObject.AddComponent<PostRunRecap>();
        var rt = recap.transform;
        recap.canvasGroup = recap.gameObject.AddComponent<CanvasGroup>();
        recap.canvasGroup.alpha = 0;
        recap.runRecapStats = new List<Achievements.Type> { Achievements.Type.KILL_ENEMIES, Achievements.Type.COLLECT_COINS, Achievements.Type.TAKE_DAMAGE };
        (recap.outcomeText, recap.runRecap) = (Text("Outcome", rt), Text("RunRecap", rt));
        (recap.statDamage, recap.statPrecision, recap.statMaxHealth, recap.statEvasion) = (Text("Damage", rt), Text("Precision", rt), Text("MaxHealth", rt), Text("Evasion", rt));
        recap.arcanaHolder = Child("Arcana", rt);
        recap.questRecaps = new List<QuestRecap>();
        for (int i = 0; i < 3; i++) // the right panel: an unlock condition's label over its bar
        {
            var slot = Child("Quest" + i, rt).gameObject.AddComponent<QuestRecap>();
            (slot.questLabel, slot.loadingBarText) = (Text("Label", slot.transform), Text("BarText", slot.transform));
            slot.loadingBarFill = Child("BarFill", slot.transform).gameObject.AddComponent<Image>();
            recap.questRecaps.Add(slot);
        }

        var icon = Prefab("PowerIcon").AddComponent<PowerIcon>();
        (icon.image, icon.text) = (icon.gameObject.AddComponent<Image>(), Text("Text", icon.transform));
        (icon.backgroundImage, icon.outline) = (Child("Background", icon.transform).gameObject.AddComponent<Image>(), Child("Outline", icon.transform).gameObject.AddComponent<Image>());
        icon.selectable = icon.gameObject.AddComponent<Button>();
        ui.hUD.powerIconPrefab = icon;
    }

    static PowerCard BuildPowerCard(Transform slot)
    {
        var card = Child("Card", slot).gameObject.AddComponent<PowerCard>();
        var t = card.transform;
        card.fadeOutDuration = 0.3f;
        card.canvasGroup = card.gameObject.AddComponent<CanvasGroup>();
        // The card is its own button (the powers menu's first selected is the first card's button).
        card.button = card.gameObject.AddComponent<Button>();
        card.button.targetGraphic = card.background = card.gameObject.AddComponent<Image>();
        card.button.onClick.AddListener(card.Click);
        card.newText = Child("New", t).gameObject;
        card.fxBehindFrame = Child("FxBehindFrame", t).gameObject.AddComponent<Image>();
        card.fxOverFrame = Child("FxOverFrame", t).gameObject;
        (card.title, card.subtitle, card.description) = (Text("Title", t), Text("Subtitle", t), Text("Description", t));
        card.separator = Child("Separator", t).gameObject.AddComponent<Image>();
        card.iconHolder = Child("IconHolder", t).gameObject;
        card.icon = card.iconHolder.AddComponent<Image>();
        card.powerUpgradeFx = Child("UpgradeFx", t).gameObject;
        card.blessedWeaponHolder = Child("BlessedWeapon", t).gameObject;
        card.blessedWeaponText = Text("Text", card.blessedWeaponHolder.transform);
        return card;
    }

    static PowerMenuButton BuildPowerMenuButton(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick)
    {
        var b = Child(name, parent).gameObject.AddComponent<PowerMenuButton>();
        b.textLabel = GameData.Loc(label);
        b.text = Text("Label", b.transform);
        b.button = b.gameObject.AddComponent<Button>();
        b.button.onClick.AddListener(onClick);
        return b;
    }
}
