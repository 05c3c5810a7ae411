/*
 * Loads the LanguageSelection scene as soon as this component is enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
    void OnEnable()
    {
        GoToMainMenu();
    }

    public void GoToMainMenu()
    {
        SceneManager.LoadScene("LanguageSelection");
    }
}
