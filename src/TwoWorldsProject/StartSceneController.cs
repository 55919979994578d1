/*
 * Drives the start screen: name entry, character choice, the waiting overlay and retry after a
 * failed connection. Start caches the Image and Text components of the selection hints and
 * character buttons with their original colors, hides the button texts and blocks button clicks.
 * It also registers with the network controller and unloads all asset bundles. Typing a name fades
 * the hints out and the buttons in; clearing it reverses both, and clicks return only once the
 * buttons finish fading in. EmitFadeScreen and NoConnection place the waiting overlay and the
 * retry dialog on the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MEC;
using Mopsicus.Plugins;

namespace TwoWorldsProject
{
    /// <summary>
    /// Контроллер стартовой сцены (выбор игрока, выбор имени)
    /// </summary>
    public class StartSceneController : MonoBehaviour
    {
        /// <summary>
        /// Parent for every overlay this controller instantiates.
        /// </summary>
        public RectTransform canvasTansform;
        public GameObject fadeScreenPrefab;
        public GameObject connectingLabelPrefab;
        public GameObject retryPrefab;


        public Button exitButton;
        public Slider volumeSlider;
        /// <summary>
        /// Applied, negated, as the volume slider's right offset in Start.
        /// </summary>
        public float sliderRightPosition;

        /// <summary>
        /// Updated on each name edit and sent with the character selection.
        /// </summary>
        [HideInInspector]
        public string selectedName = "";

        GameObject fadeScreen;

        GameObject connectionLabel;

        public GameObject[] selectObjects;
        public float selectFadeSpeed;
        /// <summary>
        /// Multiplier used only while alpha rises; falling always uses -1, so with coefficient 2 an
        /// element appears twice as fast as it fades out.
        /// </summary>
        public float disappearCoefficient;
        /// <summary>
        /// Parallel lists: each color entry holds the original color of the component at the same
        /// index, so fades change only alpha.
        /// </summary>
        List<Image> selectImages;
        List<Color> selectImagesColors;
        List<Text> selectTexts;
        List<Color> selectTextsColors;
        /// <summary>
        /// True while the matching fade coroutine runs, so edits don't start a second one.
        /// </summary>
        bool isSelectFading;
        bool selectFadeDirection;

        public GameObject[] buttonsObject;
        public float buttonsFadeSpeed;
        List<Image> buttonImages;
        List<Text> buttonTexts;
        List<Color> buttonImageColors;
        bool isButtonsFading;
        bool buttonsFadeDirection;

        UIRetry retryComponent;

        public int standaloneWidth;
        public int standaloneHeigh;

        private void Start()
        {
            // Windowed mode at the configured size.
            Screen.SetResolution(standaloneWidth, standaloneHeigh, false);
            selectImages = new List<Image>();
            selectTexts = new List<Text>();
            selectImagesColors = new List<Color>();
            selectTextsColors = new List<Color>();
            buttonImages = new List<Image>();
            buttonTexts = new List<Text>();
            buttonImageColors = new List<Color>();
            isSelectFading = false;
            isButtonsFading = false;

            for(int i = 0; i < selectObjects.Length; i++)
            {
                // A selection object contributes its Text if it has one, otherwise its Image;
                // objects with neither are skipped.
                Text text = selectObjects[i].GetComponent<Text>();
                if (text != null)
                {
                    selectTexts.Add(text);
                    selectTextsColors.Add(text.color);
                }
                else
                {
                    Image image = selectObjects[i].GetComponent<Image>();
                    if(image != null)
                    {
                        selectImages.Add(image);
                        selectImagesColors.Add(image.color);
                    }
                }
            }

            for(int i = 0; i < buttonsObject.Length; i++)
            {
                Button button = buttonsObject[i].GetComponent<Button>();
                Image image = buttonsObject[i].GetComponent<Image>();
                Text text = buttonsObject[i].GetComponent<Text>();

                // An object counts as a button image only when it also has a Button; otherwise its
                // Text, if any, is used. Images keep their color but stop taking raycasts, and
                // texts are hidden through their canvas renderer.
                if(button != null && image != null)
                {
                    buttonImages.Add(image);
                    buttonImageColors.Add(image.color);
                    image.raycastTarget = false;
                }
                else if(text != null)
                {
                    text.canvasRenderer.SetAlpha(0f);
                    buttonTexts.Add(text);
                }
            }

            if (NetworkController.network != null)
            {
                NetworkController.network.SetStartLink(this);
            }
            else
            {
                Debug.Log("Network is null, but this is wrong.");
            }
            // Stops coroutines on this component and unloads every asset bundle together with the
            // objects loaded from it.
            StopAllCoroutines();
            AssetBundle.UnloadAllAssetBundles(true);
            fadeScreen = null;
            connectionLabel = null;
            exitButton.gameObject.SetActive(true);

            volumeSlider.gameObject.GetComponent<RectTransform>().offsetMax = new Vector2(-1f * sliderRightPosition, 0f);
        }

        void SwitchSelectButtons(bool isActive)
        {
            for(int i = 0; i < buttonImages.Count; i++)
            {
                buttonImages[i].raycastTarget = isActive;
            }
        }

        /// <summary>
        /// Empty name: hints fade in, buttons fade out and stop taking clicks at once. Non-empty:
        /// the reverse, with clicks enabled when FadeButtons ends. A fade already running takes the
        /// new direction on its next frame.
        /// </summary>
        public void NameEditEvent(InputField input)
        {
            selectedName = input.text;
            if (selectedName.Length == 0)
            {
                selectFadeDirection = false;
                buttonsFadeDirection = true;
                SwitchSelectButtons(false);
            }
            else
            {
                selectFadeDirection = true;
                buttonsFadeDirection = false;
            }
            if (!isSelectFading)
            {
                StartCoroutine(FadeSelectText());
                isSelectFading = true;
            }
            if (!isButtonsFading)
            {
                StartCoroutine(FadeButtons());
                isButtonsFading = true;
            }
        }

        /// <summary>
        /// The first image, or the first text if there are no images, stands for the group, since
        /// every member gets the same alpha each step.
        /// </summary>
        float GetSelectAlpha()
        {
            if(selectImages.Count > 0)
            {
                return selectImages[0].color.a;
            }
            else if(selectTexts.Count > 0)
            {
                return selectTexts[0].color.a;
            }
            return 0f;
        }

        void SetSelectionAlpha(float a)
        {
            for(int i = 0; i < selectImages.Count; i++)
            {
                selectImages[i].color = new Color(selectImagesColors[i].r, selectImagesColors[i].g, selectImagesColors[i].b, a);
            }
            for(int i = 0; i < selectTexts.Count; i++)
            {
                selectTexts[i].color = new Color(selectTextsColors[i].r, selectTextsColors[i].g, selectTextsColors[i].b, a);
            }
        }

        void SetButtonsAlpha(float a)
        {
            for(int i = 0; i < buttonImages.Count; i++)
            {
                buttonImages[i].color = new Color(buttonImageColors[i].r, buttonImageColors[i].g, buttonImageColors[i].b, a);
            }
            for(int i = 0; i < buttonTexts.Count; i++)
            {
                // Texts fade through canvasRenderer.SetAlpha, while images get a new color built
                // from the cached one.
                buttonTexts[i].canvasRenderer.SetAlpha(a);
            }
        }

        IEnumerator FadeButtons()
        {
            bool isFinish = false;
            while (!isFinish)
            {
                // Progress is read back from the first button image, and button texts follow that
                // value.
                float alpha = buttonImages.Count > 0 ? buttonImages[0].color.a : 0f;
                // E.g. speed 2, coefficient 1 and a 0.02 s frame raise alpha by 0.04 per frame.
                alpha += Time.deltaTime * buttonsFadeSpeed * (buttonsFadeDirection ? -1f : disappearCoefficient);
                SetButtonsAlpha(alpha);
                // The loop ends once alpha passes below 0 or above 1, so the last value set may
                // lie slightly outside that range.
                if ((buttonsFadeDirection && alpha < 0f) || (!buttonsFadeDirection && alpha > 1f))
                {
                    isFinish = true;
                }
                yield return null;
            }
            // Clicks come back only after a finished fade-in.
            if (!buttonsFadeDirection)
            {
                SwitchSelectButtons(true);
            }
            
            isButtonsFading = false;
           
        }

        IEnumerator FadeSelectText()
        {
            bool isFinish = false;
            while (!isFinish)
            {
                float alpha = GetSelectAlpha();
                alpha += Time.deltaTime * selectFadeSpeed * (selectFadeDirection ? -1f : disappearCoefficient);
                SetSelectionAlpha(alpha);
                if ((selectFadeDirection && alpha < 0f) || (!selectFadeDirection && alpha > 1f))
                {
                    isFinish = true;
                }
                yield return null;
            }
            isSelectFading = false;
        }

        /// <summary>
        /// Отправка запроса на выбор игрока
        /// </summary>
        /// <param name="modelIndex"></param>
        public void SelectCharacterCommand(int modelIndex)
        {
            // The name sent is whatever the input held at its last edit.
            NetworkController.network.SelectCharacterCommand(modelIndex, selectedName);
        }

        /// <summary>
        /// Запускает экран ожидания, пока нет соединения
        /// </summary>
        public void EmitFadeScreen()
        {
            // Overlay and label are parented to the canvas without keeping world position; the
            // label is kept so NoConnection can remove it.
            fadeScreen = Instantiate(fadeScreenPrefab);
            fadeScreen.transform.SetParent(canvasTansform, false);
            fadeScreen.GetComponent<FadeScreenController>().Activate(true, 0f, true, -1, false, false, false);

            connectionLabel = Instantiate(connectingLabelPrefab);
            connectionLabel.transform.SetParent(canvasTansform, false);
        }

        /// <summary>
        /// Соединение не получилось или упало. В обоих случаях начинаем сцену заново
        /// </summary>
        public void NoConnection(string message)
        {
            // The retry dialog replaces the connecting label; the fade screen stays.
            if (connectionLabel != null)
            {
                Destroy(connectionLabel);
            }
            GameObject go = Instantiate(retryPrefab);
            go.GetComponent<UIReconnect>().SetSecondaryText(message);
            go.transform.SetParent(canvasTansform, false);
            // The first Button found among the dialog's children triggers ReloadScene.
            go.GetComponentInChildren<Button>().onClick.AddListener(ReloadScene);
            retryComponent = go.GetComponent<UIRetry>();
            retryComponent.Init();
        }

        void ReloadScene()
        {
            // Retry emission is switched off first. Without a retry component the scene at build
            // index 0 is loaded directly.
            NetworkController.network.SetEmitRetry(false);
            if (retryComponent != null)
            {
                retryComponent.ReloadCommand();
            }
            else
            {
                SceneManager.LoadScene(0);
            }
        }

        public void ExitCommand()
        {
            // Places a new fade overlay on the canvas; unlike EmitFadeScreen, it keeps no
            // reference to it.
            GameObject go = Instantiate(fadeScreenPrefab);
            go.transform.SetParent(canvasTansform, false);
            go.GetComponent<FadeScreenController>().Activate(true, 0f, false, -1, false, false, true);
            
        }
    }
}
