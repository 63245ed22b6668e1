/*
 * Reads the pause, slow-motion and super-slow input actions and sets the global Time.timeScale
 * from them. The three flags form one exclusive mode: a press toggles its own mode and clears the
 * other two. The scale is written only on frames with a press, and it becomes 0, 0.1, 0.01 or 1.
 */
using InControl;
using Landfall.TABS_Input;
using UnityEngine;
using Parkour;

namespace ParkourScripts
{
    public class ConstTimeApplyBehaviour : MonoBehaviour
    {
        PlayerActions playerActions;

        bool m_toggledPause = false;
        bool m_toggledSlowmo = false;
        bool m_toggledSuperSlowmo = false;

        private void Update()
        {
            // PlayerActions is read once in Start, and nothing happens while it is null.
            if (playerActions == null)
                return;

            try
            {
                bool toggleTimePressed = playerActions.m_toggleTime.WasPressed;
                bool toggleSlowMotionPressed = playerActions.m_toggleSlowMotion.WasPressed;
                bool toggleSuperSlowPressed = playerActions.m_toggleSuperSlow.WasPressed;

                if (!toggleTimePressed && !toggleSlowMotionPressed && !toggleSuperSlowPressed)
                    return;

                // If several keys are pressed in the same frame, only the first in the order
                // pause, slow motion, super-slow is handled.
                if (toggleTimePressed)
                {
                    m_toggledPause = !m_toggledPause;
                    m_toggledSlowmo = m_toggledSuperSlowmo = false;
                }
                else if (toggleSlowMotionPressed)
                {
                    m_toggledSlowmo = !m_toggledSlowmo;
                    m_toggledPause = m_toggledSuperSlowmo = false;
                }
                else if (toggleSuperSlowPressed)
                {
                    m_toggledSuperSlowmo = !m_toggledSuperSlowmo;
                    m_toggledSlowmo = m_toggledPause = false;
                }

                // Example: with slow motion on, pressing pause sets pause and clears slow motion,
                // giving 0. Pressing pause again clears all flags, giving 1.
                if (m_toggledPause)
                {
                    Time.timeScale = 0f;
                    return;
                }
                else if (m_toggledSlowmo)
                {
                    Time.timeScale = 0.1f;
                    return;
                }
                else if (m_toggledSuperSlowmo)
                {
                    Time.timeScale = 0.01f;
                    return;
                }
                else
                    Time.timeScale = 1f;
            }
            catch (System.Exception e)
            {
                Loader.LogError(e.Message);
            }
        }

        void Start()
        {
            playerActions = PlayerActions.Instance;
        }
    }
}
