/*
 * Queues popup requests and shows them one at a time in arrival order. Each Open overload builds a
 * PopupData, or takes one directly, appends it and calls OpenPopup. OpenPopup does nothing while
 * actualPopUp is set; otherwise it takes the oldest entry, picks the PopUp instance for its type,
 * calls Setup, removes the entry and shows the shared background. ClosePopup is called by the
 * popup itself after its exit tween. It hides the background and the instance, clears actualPopUp
 * and calls OpenPopup again, so the next queued request appears immediately.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace ProjectParadise
{
    public class PopUpManager : SingletonMonoBehaviour<PopUpManager>
    {
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private PopUp genericPopUp;
        [SerializeField]
        private PopUp dailyBonus;
        [SerializeField]
        private PopUp twoTextButtonPopup;

        /// <summary>
        /// Requests not yet shown; the one on screen has already been removed.
        /// </summary>
        private List<PopupData> popupDataList;
        /// <summary>
        /// Non-null while a popup is on screen; OpenPopup treats it as the lock.
        /// </summary>
        private PopUp actualPopUp;

        private void Awake()
        {
            // The queue exists only after Awake; an Open call before that would hit a null list.
            popupDataList = new List<PopupData>();
        }

        public void Open(PopupData popupData)
        {
            popupDataList.Add(popupData);
            OpenPopup();
        }

        /// <summary>
        /// Message-only popup with okText as the button text, no actions and xButton false;
        /// PopUp.Setup shows OK only when buttonText is non-null.
        /// </summary>
        public void Open(string title, string message, string buttonText, PopupType type)
        {
            PopupData cloud_popup = new PopupData(title, message, buttonText, null, null, null, false, null, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        /// <summary>
        /// A single OK action is wrapped in a list; a null buttonAct becomes a one-item list whose
        /// null adds nothing, so OK just closes.
        /// </summary>
        public void Open(string title, string message, Action buttonAct,  string buttonText, PopupType type)
        {
            List<Action> acts = new List<Action>();
            acts.Add(buttonAct);
            PopupData cloud_popup = new PopupData(title, message, buttonText, null, acts, null, false, null, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        /// <summary>
        /// Passes enableImage, which makes PopUp.Setup hold back the OK button until the reward
        /// animation ends.
        /// </summary>
        public void Open(string title, string message, Action buttonAct, string buttonText, PopupType type, bool enableImage)
        {
            List<Action> acts = new List<Action>();
            acts.Add(buttonAct);
            PopupData cloud_popup = new PopupData(title, message, buttonText, null, acts, null, false, null, type,enableImage);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }



        /// <summary>
        /// With xButton true and no Yes list, PopUp.Setup shows Yes and No and hides OK. In the
        /// main scene Yes is rewired to run these OK actions, while No just closes.
        /// </summary>
        public void Open(string title, string message, Action buttonAct, string buttonText, bool xButton, PopupType type)
        {
            List<Action> acts = new List<Action>();
            acts.Add(buttonAct);
            PopupData cloud_popup = new PopupData(title, message, buttonText, null, acts, null, xButton, null, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        public void Open(string title, string message, List<Action> buttonAct, string buttonText, PopupType type)
        {
            PopupData cloud_popup = new PopupData(title, message, buttonText, null, buttonAct, null, false, null, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        /// <summary>
        /// Null callbacks become null lists rather than empty ones. xButton is forced true, so both
        /// buttons show even if both actions are null. noText is null in this constructor, so No
        /// keeps its current label.
        /// </summary>
        public void Open(string title, string message, Action actYes, string yesText, Action actNo, PopupType type)
        {
            List<Action> actionsYes = null;
            if (actYes != null)
            {
                actionsYes = new List<Action>();
                actionsYes.Add(actYes);
            }

            List<Action> actionsNo = null;
            if (actNo != null)
            {
                actionsNo = new List<Action>();
                actionsNo.Add(actNo);
            }

            PopupData cloud_popup = new PopupData(title, message, null, yesText, null, actionsYes, true, actionsNo, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        /// <summary>
        /// Uses the noText constructor, where xButton is false, so Yes and No appear only if actYes
        /// or actNo is non-null.
        /// </summary>
        public void Open(string title, string message, Action actYes, string yesText, Action actNo, string noText, PopupType type)
        {
            List<Action> actionsYes = null;
            if (actYes != null)
            {
                actionsYes = new List<Action>();
                actionsYes.Add(actYes);
            }

            List<Action> actionsNo = null;
            if (actNo != null)
            {
                actionsNo = new List<Action>();
                actionsNo.Add(actNo);
            }

            PopupData cloud_popup = new PopupData(title, message, null, yesText, null, actionsYes, noText, actionsNo, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        /// <summary>
        /// No never has an action. With actYes null there is no list, xButton is false and okText
        /// is null, so Setup shows no button at all.
        /// </summary>
        public void Open(string title, string message, Action actYes, string yesText, string noText, PopupType type)
        {
            List<Action> actionsYes = null;
            if (actYes != null)
            {
                actionsYes = new List<Action>();
                actionsYes.Add(actYes);
            }

            List<Action> actionsNo = null;


            PopupData cloud_popup = new PopupData(title, message, null, yesText, null, actionsYes, noText,  actionsNo, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        /// <summary>
        /// Same as the six-argument yes/no overload, but the caller chooses xButton.
        /// </summary>
        public void Open(string title, string message, Action actYes, string yesText, Action actNo,bool xButton, PopupType type)
        {
            List<Action> actionsYes = null;
            if (actYes != null)
            {
                actionsYes = new List<Action>();
                actionsYes.Add(actYes);
            }

            List<Action> actionsNo = null;
            if (actNo != null)
            {
                actionsNo = new List<Action>();
                actionsNo.Add(actNo);
            }

            PopupData cloud_popup = new PopupData(title, message, null, yesText, null, actionsYes, xButton, actionsNo, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }


        /// <summary>
        /// The lists are stored as given, and xButton is forced true.
        /// </summary>
        public void Open(string title, string message, List<Action> actYes, string yesText, List<Action> actNo, PopupType type)
        {
            PopupData cloud_popup = new PopupData(title, message, null, yesText, null, actYes, true, actNo, type);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }

        /// <summary>
        /// Both lists hold one item even when an action is null, so Setup shows both buttons; the
        /// type is fixed to TwoTextButton.
        /// </summary>
        public void Open(string title, string message, string messageTwo, Action actYes, string yesText, Action actNo, string noText)
        {
            List<Action> actionsYes = new List<Action>();
            List<Action> actionsNo = new List<Action>();

            actionsYes.Add(actYes);
            actionsNo.Add(actNo);

            PopupData cloud_popup = new PopupData(title, message, messageTwo, null, yesText, null, actionsYes, noText, actionsNo, PopupType.TwoTextButton);
            popupDataList.Add(cloud_popup);
            OpenPopup();
        }


        private void OpenPopup()
        {
            if (actualPopUp != null)
            {
                return;
            }
            if (popupDataList.Count > 0)
            {
                // Setup runs before the entry is removed from the queue; background activation
                // comes last.
                actualPopUp = GetPopup(popupDataList[0].type);
                actualPopUp.Setup(popupDataList[0]);
                popupDataList.RemoveAt(0);

                background.SetActive(true);
            }
        }

        public void ClosePopup()
        {
            if (actualPopUp == null)
            {
                return;
            }
            // The instance is deactivated here, but if the next request maps to the same instance,
            // its Setup reactivates it within the same call.
            background.SetActive(false);
            actualPopUp.gameObject.SetActive(false);
            actualPopUp = null;

            OpenPopup();
        }

        private PopUp GetPopup(PopupType type)
        {
            PopUp popup = null;
            switch (type)
            {
                case PopupType.Generic:
                    popup = genericPopUp;
                    break;
                case PopupType.DailyBonus:
                    popup = dailyBonus;
                    break;
                case PopupType.TwoTextButton:
                    popup = twoTextButtonPopup;
                    break;
                // Album shares the generic instance; PopUp.Setup switches its album view by type.
                case PopupType.Album:
                    popup = genericPopUp;
                    break;
                default:
                    break;
            }
            return popup;
        }

    }
}
