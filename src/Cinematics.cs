/*
 * Plays a cutscene of typewriter dialogues and Cinemachine cameras, both taken from the children
 * of two parents. Awake hides every dialogue, sets every camera's priority to 0 and the first
 * camera's to 1, then shows the first dialogue after timeBeforeAutoStart. In automatic mode, each
 * dialogue's shown event starts a delayed fade, and its disappeared event opens the next dialogue.
 * In passOnClick mode, the shown event only clears isShowing. Each click in Update then either
 * skips the typing or fades the current dialogue and opens the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using Febucci.UI;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
public class Cinematics : MonoBehaviour
{
    #region Variables
    private List<GameObject> dialogues = new List<GameObject>();
    private List<CinemachineCamera> cams = new List<CinemachineCamera>();

    public float timeBeforeAutoStart = 1.5f;
    public float timeBeforeNextDialogue = 1.5f;
    public float timeBeforeNextDialogueOnClick = 1.5f;
    public float timeBeforeFade = 0.5f;

    public bool passOnClick = false;
    public bool isShowing = true;

    [Header("REFERENCES")]
    public Transform dialoguesParent;
    public Transform camerasParent;
    public GameObject canvasFades;

    [Header("DEBUG")]
    public int camIndex = 0;
    public int dialogueIndex = 0;

    #endregion

    private void Awake()
    {
        canvasFades.SetActive(true);

        if (passOnClick)
        {
            // In click mode, the fade starts with no wait after a click.
            timeBeforeFade = 0;
        }

        foreach (Transform dialogue in dialoguesParent)
        {
            dialogues.Add(dialogue.gameObject);
            dialogue.gameObject.SetActive(false);
            if (passOnClick)
            {
                dialogue.GetComponent<TypewriterByWord>().disappearanceDelay = 0.1f;
            }
        }

        if (passOnClick)
        {
            for (int i = 0; i < dialogues.Count; i++)
            {
                TypewriterByWord text = dialogues[i].GetComponent<TypewriterByWord>();
                // The last dialogue gets no listener. In click mode, isShowing stays true on it,
                // so clicks only skip its typing.
                if (i + 1 < dialogues.Count)
                {
                    TypewriterByWord nextText = dialogues[i + 1].GetComponent<TypewriterByWord>();
                    // Clicks wait for this: false means the current text has finished typing, so
                    // the next click may advance.
                    text.onTextShowed.AddListener(() => isShowing = false);
                }
            }
        }
        else
        {
            for (int i = 0; i < dialogues.Count; i++)
            {
                TypewriterByWord text = dialogues[i].GetComponent<TypewriterByWord>();
                // In automatic mode, the last dialogue neither fades nor opens another, so the
                // chain stops there.
                if (i + 1 < dialogues.Count)
                {
                    TypewriterByWord nextText = dialogues[i + 1].GetComponent<TypewriterByWord>();
                    // Each lambda captures that iteration's own text and nextText, so every
                    // dialogue fades itself and then opens its own successor.
                    text.onTextShowed.AddListener(() => FadeWithDelay(text.gameObject));
                    text.onTextDisappeared.AddListener(() => NextDialogueWithDelay(nextText.gameObject));
                }
            }
        }

        foreach (Transform cam in camerasParent)
        {
            cams.Add(cam.GetComponent<CinemachineCamera>());
            cam.GetComponent<CinemachineCamera>().Priority = 0;
        }

        // Needs at least one camera child, as WaitForAutoStart needs at least one dialogue.
        cams[0].Priority = 1;
        StartCoroutine(WaitForAutoStart());
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Every left click, in both modes, moves to the next camera in child order and wraps
            // after the last one; with 3 cameras the index goes 0, 1, 2, 0.
            cams[camIndex].Priority = 0;
            camIndex++;
            if (camIndex >= cams.Count)
            {
                camIndex = 0;
            }
            cams[camIndex].Priority = 1;


            if (!passOnClick) return;

            if (!isShowing)
            {
                FadeWithDelay(dialogues[dialogueIndex]);
                // Setting isShowing back to true means later clicks skip typing until the new
                // text's shown event fires.
                isShowing = true;
                dialogueIndex++;
                if (dialogueIndex >= dialogues.Count)
                {
                    dialogueIndex = 0;
                }
                NextDialogueWithDelay(dialogues[dialogueIndex]);
            }
            else
            {
                // A click while the text is still typing finishes it at once instead of advancing.
                dialogues[dialogueIndex].GetComponent<TypewriterByWord>().SkipTypewriter();
            }

        }
        

    }

    IEnumerator WaitForAutoStart()
    {
        // Uses scaled time, unlike the realtime waits below.
        yield return new WaitForSeconds(timeBeforeAutoStart);
        dialogues[0].SetActive(true);
    }

    public void NextDialogueWithDelay(GameObject dialogue)
    {
        StartCoroutine(Co_NextDialogueWithDelay(dialogue));
    }

    public void FadeWithDelay(GameObject text)
    {
        StartCoroutine(Co_FadeWithDelay(text.GetComponent<TypewriterByWord>()));
    }

    IEnumerator Co_FadeWithDelay(TypewriterByWord text)
    {
        yield return new WaitForSecondsRealtime(timeBeforeFade);

        text.StartDisappearingText();
    }

    IEnumerator Co_NextDialogueWithDelay(GameObject dialogue)
    {
        // Click mode waits timeBeforeNextDialogue and automatic mode waits
        // timeBeforeNextDialogueOnClick. Both use realtime waits, so the time scale does not
        // stretch them.
        if (passOnClick)
        {
            yield return new WaitForSecondsRealtime(timeBeforeNextDialogue);
        }
        else
        {
            yield return new WaitForSecondsRealtime(timeBeforeNextDialogueOnClick);
        }
        dialogue.SetActive(true);
    }
}
