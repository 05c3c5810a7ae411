/*
 * Shows a language picker at first launch. Start makes the OS cursor visible, activates the
 * title-screen input layer and loads the save unless the build erases it at start. If no locale is
 * stored, it builds one button per configured locale, each labelled by looking up localeNames in
 * that same locale; otherwise it loads MenuTitle straight away. SelectLocale stores the choice as
 * the startup language and loads MenuTitle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using TMPro;

public class LanguageSelection : MonoBehaviour
{
    public GameObject baseButton;

    public RectTransform lines;

    public LocalizedString localeNames;

    public void Start()
    {
        Managers.UI.cursorHolder.SetOSCursorVisible(true);
        Managers.UI.cursorHolder.SetOSCursor(Managers.UI.cursorHolder.defaultCursorTexture, Managers.UI.cursorHolder.defaultHotspot);
        Managers.INPUT.SetLayerActive(InputManager.Layer.TitleScreen);
        if (!Managers.S.buildData.eraseSaveAtStart) { Managers.S.Load(); }
        // A missing settings save, a null locale and an empty locale all count as no language
        // chosen.
        if (!Managers.S.HasSettingSave() || Managers.S.settingSave.gameplay.locale == null || Managers.S.settingSave.gameplay.locale == "")
        {
            Managers.S.buildData.gameConfig.metaData.locales.ForEach(l =>
            {
                GameObject clone = Instantiate(baseButton, transform);
                // Each lambda captures its own loop element, so every button passes its own locale
                // code.
                clone.GetComponent<Button>().onClick.AddListener(() => SelectLocale(l.Identifier.Code));
                clone.GetComponent<ButtonMenuTitle>().menuLanguage = this;
                clone.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString(localeNames.TableReference, localeNames.TableEntryReference, l);
            }
            );
        }
        else { SceneManager.LoadScene("MenuTitle"); }
    }

    public void SelectLocale(string locale)
    {
        Managers.S.startupLanguage = locale;
        SceneManager.LoadScene("MenuTitle");
    }

    /// <summary>
    /// Moves the highlight lines to the given button's position and shows them. Each button gets
    /// this component through menuLanguage.
    /// </summary>
    public void SetLinesAtRectTransform(RectTransform rt)
    {
        lines.position = rt.position;
        lines.gameObject.SetActive(true);
    }
}
