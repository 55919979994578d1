using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TwoWorldsProject;

namespace UIChat
{
    /// <summary>
    /// Chat panel: the active button (or Enter) opens the input line and, when it is open, sends
    /// the typed text; the deactive button (or Escape) closes it. Incoming lines are shown in
    /// messagesText, the newest last.
    /// </summary>
    public class ChatController : MonoBehaviour
    {
        public GameObject inputRoot;
        public InputField inputField;
        public Text messagesText;
        public int maxMessages = 10;

        private List<string> messages = new List<string>();
        private bool isActive;
        // Enter and Escape reach this both from ChatInputController and from the input system in
        // the same frame; only the first call of a frame acts.
        private int lastPressFrame = -1;

        private void Start()
        {
            SetActive(false);
        }

        private bool IsRepeatedPress()
        {
            if (lastPressFrame == Time.frameCount)
                return true;
            lastPressFrame = Time.frameCount;
            return false;
        }

        private void SetActive(bool value)
        {
            isActive = value;
            GameData.isChatActive = value;
            if (inputRoot != null)
            {
                inputRoot.SetActive(value);
            }
        }

        public void PressActiveButton()
        {
            if (IsRepeatedPress())
                return;

            if (!isActive)
            {
                SetActive(true);
                return;
            }

            string message = inputField.text.Trim();
            if (message.Length > 0 && NetworkController.network != null)
            {
                NetworkController.network.SendTextMessage(message);
                AnalyticsController.Message(GameData.myId, message);
            }
            inputField.text = "";
            SetActive(false);
        }

        public void PressDeactiveButton()
        {
            if (IsRepeatedPress() || !isActive)
                return;

            inputField.text = "";
            SetActive(false);
        }

        public void ShowMessage(string line)
        {
            messages.Add(line);
            if (messages.Count > maxMessages)
            {
                messages.RemoveAt(0);
            }
            if (messagesText != null)
            {
                messagesText.text = string.Join("\n", messages);
            }
        }
    }
}
