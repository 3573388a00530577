/*
 * Drives the main menu panel, using its CanvasGroup.blocksRaycasts as the flag for whether the
 * menu has focus. Opening the pause, user or staff view turns it off, and each request's OnClose
 * turns it back on. The start button turns it off before cross-fading the animator to GameStart.
 * Update also opens the pause menu on the UIExit button and refreshes the version label.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public Animator animator;
    public CanvasGroup canvasGroup;
    public Button startButton;
    public TextMeshProUGUI verisonCode;

    private void Awake()
    {
        startButton.onClick.AddListener(() =>
        {
            // Blocking raycasts first stops further clicks on the menu while the start transition
            // plays.
            canvasGroup.blocksRaycasts = false;

            // A zero transition time jumps straight into the GameStart state.
            animator.CrossFade("GameStart", 0f);
        });
    }

    private void Update()
    {
        if (Game.I == null) return;

        // Requiring blocksRaycasts keeps UIExit from stacking a second pause menu while one opened
        // from here is still up.
        if (canvasGroup.blocksRaycasts && UIManager.Instance.IsButtonDown("UIExit"))
        {
            canvasGroup.blocksRaycasts = false;

            var request = new UIRequest_PauseMenu()
            {
                OnClose = () =>
                {
                    canvasGroup.blocksRaycasts = true;
                }
            };

            UIManager.Instance.StackView<UI_PauseMenu>(request);
        }

        verisonCode.text = "v" + Application.version;
    }

    public void ChangeLanguage(string _languageCode)
    {
        LocalizationManager.CurrentLanguageCode = _languageCode;
    }

    public void OnGameStart()
    {
        Game.I.StartGame();
    }

    public void User()
    {
        canvasGroup.blocksRaycasts = false;

        var request = new UIRequest_User()
        {
            OnClose = () =>
            {
                canvasGroup.blocksRaycasts = true;
            }
        };

        UIManager.Instance.StackView<UI_User>(request);
    }

    public void Pause()
    {
        canvasGroup.blocksRaycasts = false;

        var request = new UIRequest_PauseMenu()
        {
            OnClose = () =>
            {
                canvasGroup.blocksRaycasts = true;
            }
        };

        UIManager.Instance.StackView<UI_PauseMenu>(request);
    }

    public void Staff()
    {
        canvasGroup.blocksRaycasts = false;

        var request = new UIRequest_Staff()
        {
            OnClose = () =>
            {
                canvasGroup.blocksRaycasts = true;
            }
        };

        UIManager.Instance.StackView<UI_Staff>(request);
    }

    public void PlaySound(GameModules.SoundModule.SoundEffectConfig _config)
    {
        if (_config != null)
        {
            SoundManager.Instance.PlaySoundEffect(_config, false);
        }
    }
}
