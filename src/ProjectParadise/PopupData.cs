/*
 * Data carrier for one popup request: texts, per-button action lists, the xButton flag, the
 * reward-image flag and the PopupType that PopUpManager uses to choose an instance. The four
 * constructors differ in which of noText, xButton, enableImage and messageTwo they accept. Each
 * turns a null title into an empty string and leaves fields it does not take at their defaults,
 * null or false. The lists are stored by reference and read by PopUp.Setup when the popup is
 * shown, not when it is queued, so later changes to a list still take effect. PopupDataOnline is a
 * separate serializable record carrying a recipient id and a numeric notification type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectParadise
{
    public class PopupData
    {
        /// <summary>
        /// Null means the button has no action; PopUp.Setup folds a non-null list into one delegate
        /// in list order.
        /// </summary>
        public List<Action> actionsOk;
        public List<Action> actionsYes;
        public List<Action> actionsNo;
        /// <summary>
        /// When true, PopUp.Setup shows Yes and No and hides OK, whatever the lists contain.
        /// </summary>
        public bool xButton;

        public string title;
        public string message;
        public string messageTwo;
        public string okText;
        public string yesText;
        public string noText;
        /// <summary>
        /// Set only by the ten-argument constructor that takes enableImage; it enables the reward
        /// image and delays the OK button.
        /// </summary>
        public bool _enableImage;

        public PopupType type;

        /// <summary>
        /// noText is fixed to null here, so the No button keeps whatever label it already had.
        /// </summary>
        public PopupData(string title, string message, string okText, string yesText, 
            List<Action> actionsOk, List<Action> actionsYes, bool xbutton, List<Action> actionsNo, PopupType type)
        {
            this.type = type;
            if (title != null)
            {
                this.title = title;
            }
            else
            {
                this.title = string.Empty;
            }
            this.message = message;
            this.okText = okText;
            this.yesText = yesText;
            this.actionsOk = actionsOk;
            this.actionsYes = actionsYes;
            this.actionsNo = actionsNo;
            this.xButton = xbutton;
            this.noText = null;
		}

        public PopupData(string title, string message, string okText, string yesText,
            List<Action> actionsOk, List<Action> actionsYes, bool xbutton, List<Action> actionsNo, PopupType type, bool enableImage)
        {
            this.type = type;
            if (title != null)
            {
                this.title = title;
            }
            else
            {
                this.title = string.Empty;
            }
            this.message = message;
            this.okText = okText;
            this.yesText = yesText;
            this.actionsOk = actionsOk;
            this.actionsYes = actionsYes;
            this.actionsNo = actionsNo;
            this.xButton = xbutton;
            this._enableImage = enableImage;
            this.noText = null;
        }

        /// <summary>
        /// Takes noText and forces xButton to false.
        /// </summary>
        public PopupData(string title, string message, string okText, string yesText, 
            List<Action> actionsOk, List<Action> actionsYes, string noText, List<Action> actionsNo, PopupType type)
        {
            this.type = type;
            if (title != null)
            {
                this.title = title;
            }
            else
            {
                this.title = string.Empty;
            }
            xButton = false;
            this.message = message;
            this.okText = okText;
            this.yesText = yesText;
            this.actionsOk = actionsOk;
            this.actionsYes = actionsYes;
            this.actionsNo = actionsNo;
            this.noText = noText;
        }

        /// <summary>
        /// The only constructor that sets messageTwo; xButton is left at its default of false.
        /// </summary>
        public PopupData(string title, string message, string messageTwo, string okText, string yesText,
            List<Action> actionsOk, List<Action> actionsYes, string noText, List<Action> actionsNo, PopupType type)
        {
            this.type = type;
            if (title != null)
            {
                this.title = title;
            }
            else
            {
                this.title = string.Empty;
            }
            this.message = message;
            this.messageTwo = messageTwo;
            this.okText = okText;
            this.yesText = yesText;
            this.actionsOk = actionsOk;
            this.actionsYes = actionsYes;
            this.actionsNo = actionsNo;
            this.noText = noText;
        }
    }

    /// <summary>
    /// Serializable, so Unity serialization covers the public fields; the empty constructor allows
    /// filling them one by one.
    /// </summary>
    [Serializable]
    public class PopupDataOnline
    {

        public string title;
        public string message;
        public string buttonText;
        public int notificationType;
        public int toPlayerId;

        public PopupDataOnline() { }

        public PopupDataOnline(int toPlayerId, string title, string message, string buttonText, int notificationType)
        {
            this.title = title;
            this.message = message;
            this.buttonText = buttonText;
            this.notificationType = notificationType;
            this.toPlayerId = toPlayerId;
        }
    }
}
