/*
 * Serializable pair linking a LifetimeQuest condition to one DialogueData entry.
 */
using Unity.VisualScripting;
using UnityEngine;

[System.Serializable]
public struct ConditionDialogue
{
    [SerializeField] public LifetimeQuest condition;
    public DialogueData dialogue;
}
