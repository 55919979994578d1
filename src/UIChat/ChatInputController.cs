/*
 * Sends Enter presses to the chat's active button and Escape presses to its deactivate button.
 */
using UnityEngine;

namespace UIChat
{
    public class ChatInputController : MonoBehaviour
    {
        public ChatController chatController;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                chatController.PressActiveButton();
                // Returning here means Enter wins when both keys are pressed in the same frame.
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                chatController.PressDeactiveButton();
            }
        }
    }
}
