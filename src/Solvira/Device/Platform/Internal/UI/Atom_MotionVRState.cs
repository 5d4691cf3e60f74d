/*
 * Each frame shows the panel matching MotionVR_Manager's state, with Searching also covering
 * ConnectionLost, and shows the retry button, which calls RestartResearch, only when the manager's
 * usage is Usage.Optionnal.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.Device.Platform.Internal.MotionVR;

namespace Solvira.Device.Platform.Internal.UI
{
    public class Atom_MotionVRState : MonoBehaviour
    {
        public GameObject Connected, Searching, Disconnected, Initialization;
        public Button RetryButton;

        void Start()
        {
            RetryButton.onClick.RemoveAllListeners();
            RetryButton.onClick.AddListener(() => RestartResearch());
            Update();
        }

        void Update()
        {
            Connected.SetActive(MotionVR_Manager.GetState() == State.Running);
            Searching.SetActive(MotionVR_Manager.GetState() == State.Searching || MotionVR_Manager.GetState() == State.ConnectionLost);
            Initialization.SetActive(MotionVR_Manager.GetState() == State.Initialization);
            // Disconnected covers any state not matched above, read back from the three panels
            // just set.
            Disconnected.SetActive(!Connected.activeSelf && !Searching.activeSelf && !Initialization.activeSelf);

            RetryButton.gameObject.SetActive(PersistentSingleton<MotionVR_Manager>.Instance.usage == Usage.Optionnal);
        }

        public void RestartResearch()
        {
            MotionVR_Manager.RestartResearch();
        }
    }
}
