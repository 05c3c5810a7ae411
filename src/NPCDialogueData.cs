/*
 * Chooses which dialogue an NPC plays, based on save progress. An unplayed first-encounter
 * dialogue wins outright. Otherwise, unplayed conditional dialogues whose condition holds are the
 * candidates. Only when there are none, and a chanceTriggeringDialogueIfDefault percent roll
 * passes, are default dialogues with a fulfilled condition used, whether played or not.
 * ComputeDialogueToPlay picks one candidate at random, or returns null.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using static Renrovio.CoolUtils.ListUtils;
using System.Linq;
using static Renrovio.CoolUtils.RandomUtils;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/NPC Dialogue Data")]
public class NPCDialogueData : SerializedScriptableObject
{
    public DialogueData firstEncounterDialogue;
    public List<ConditionDialogue> defaultDialogues;
    public List<ConditionDialogue> conditionalDialogues;

    public int chanceTriggeringDialogueIfDefault = 100;

    public DialogueData ComputeDialogueToPlay()
    {
        List<DialogueData> list = GetPossibleNewDialogues();
        if (list == null || list.Count == 0)
            return null;
        int rand = Renrovio.CoolUtils.RandomUtils.Random(this, 0, list.Count);
        return list[rand];
    }
    public List<DialogueData> GetPossibleNewDialogues()
    {
        List<DialogueData> res = new();

        Managers.S.save.playedDialogues ??= new();
        if (firstEncounterDialogue != null && !Managers.S.save.playedDialogues.Contains(firstEncounterDialogue.name))
        {
            res.Add(firstEncounterDialogue);
            return res;
        }

        conditionalDialogues.ForEach(d =>
        {
            if (d.dialogue != null && d.condition.IsFulfilled() && !Managers.S.save.playedDialogues.Contains(d.dialogue.name))
                res.Add(d.dialogue);
        });

        if (res.IsEmpty())
        {
            // A failed roll returns the empty list, so the NPC has no dialogue this time.
            if (!PercentChance(chanceTriggeringDialogueIfDefault))
                return res;

            defaultDialogues.ForEach(d =>
            {
                if (d.dialogue != null && d.condition.IsFulfilled())
                    res.Add(d.dialogue);
            });
        }

        return res;
    }
}
