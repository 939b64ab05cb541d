/*
 * Shows popups one at a time from a static queue. MakePopUp can be called from anywhere and only
 * enqueues; every instance shares the queue. Each frame in the Clean state, Update takes the
 * oldest popup, fills the title and message, shows or hides the close button and switches to
 * Active. Okay runs the popup's callback and Close does not; both then hide the popup and return
 * to Clean, so the next queued popup appears on a later frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALMEDOR.Uplink
{
    public class AdvancedPackageManagerResultVisual : MonoBehaviour
    {
        public enum PopUpState
        {
            Clean,
            Active
        }
        
        [Serializable]
        public class PopUp
        {
            public string title;
            public string message;
            public Action closeAction;
            public bool closable;
        }

        /// <summary>
        /// First in, first out; shared by all instances, so with two instances each popup is shown
        /// by whichever one takes it first.
        /// </summary>
        static List<PopUp> popUpCollection = new List<PopUp>();
        PopUp currentPopUp;

        public Text title;
        public Text message;
        public GameObject closeButton;
        public GameObject popup;

        /// <summary>
        /// Active blocks Update from taking the next popup until Okay or Close resets it.
        /// </summary>
        public PopUpState popupState;

        public static void MakePopUp(string _title, string _message, Action _callback = null, bool _closable = false)
        {
            PopUp popUp = new PopUp
            {
                title = _title.ToUpper(),
                message = _message,
                closeAction = _callback,
                closable = _closable
            };
            popUpCollection.Add(popUp);
        }

        void Update()
        {
            if (popupState == PopUpState.Clean)
            {
                if (popUpCollection.Count > 0)
                {
                    currentPopUp = popUpCollection[0];
                    popUpCollection.RemoveAt(0);
                    
                    title.text = currentPopUp.title;
                    message.text = currentPopUp.message;
                    closeButton.SetActive(currentPopUp.closable);
                    popup.SetActive(true);
                    popupState = PopUpState.Active;
                }
            }
        }

        public void Okay()
        {
            // The callback runs before the state returns to Clean, so a popup that it enqueues
            // appears on a later frame.
            if (currentPopUp.closeAction != null)
            {
                currentPopUp.closeAction.Invoke();
            }
            popup.SetActive(false);
            popupState = PopUpState.Clean;
        }
        
        /// <summary>
        /// Hides without running the callback.
        /// </summary>
        public void Close()
        {
            popup.SetActive(false);
            popupState = PopUpState.Clean;
        }
    }
}
