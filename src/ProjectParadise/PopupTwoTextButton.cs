/*
 * PopUp variant with a second message text that reuses the base click latch, exit tween and close
 * path. Its Setup clears listeners and callbacks like the base, but never touches the image, album
 * or OK visibility. It shows both Yes and No whenever either action list is non-null. OK is wired
 * to CloseMe, which sets the latch and slides the popup out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class PopupTwoTextButton : PopUp
    {
        public override void Setup(PopupData data)
        {
            clicked = false;

            buttonOk.onClick.RemoveAllListeners();
            buttonYes.onClick.RemoveAllListeners();
            buttonNo.onClick.RemoveAllListeners();
            buttonYes.gameObject.SetActive(false);
            buttonNo.gameObject.SetActive(false);

            messagePopUp.text = data.message;
            messageTwoPopUp.text = data.messageTwo;
            titlePopUp.text = data.title;

            actionsOk = null;
            actionsYes = null;
            actionsNo = null;


            if (data.noText != null)
            {
                buttonNo.transform.GetChild(0).GetComponent<Text>().text = data.noText;
            }

            if (data.yesText != null)
            {
                buttonYes.transform.GetChild(0).GetComponent<Text>().text = data.yesText;
            }

            // generacion del multiactions yes
            if (data.actionsYes != null)
            {
                buttonYes.gameObject.SetActive(true);
                buttonNo.gameObject.SetActive(true);
                foreach (Action a in data.actionsYes)
                {
                    actionsYes += a;
                }
            }

            // generacion del multiactions no
            if (data.actionsNo != null)
            {
                buttonYes.gameObject.SetActive(true);
                buttonNo.gameObject.SetActive(true);
                foreach (Action a in data.actionsNo)
                {
                    actionsNo += a;
                }
            }

            // OK's visibility is left as it was, so it shows only if an earlier state left it
            // active.
            buttonOk.onClick.AddListener(CloseMe);
            buttonYes.onClick.AddListener(Yes);
            buttonNo.onClick.AddListener(No);

            gameObject.SetActive(true);
            EntryTransitionUp();
        }
        public void CloseMe()
        {
            if (clicked)
            {
                return;
            }

            buttonOk.onClick.RemoveAllListeners();

            AudioController.Play("0024_ui_feedback_12");
            clicked = true;
            ExitTransitionDown();
            // CloseMe stores itself as the next action; when DisablePopUp calls it, clicked is
            // already true, so it returns at the guard and only ClosePopup follows.
            nextAction = CloseMe;
        }
    }
}
