/*
 * Wraps one RollDice component and swaps the scene between a dice view and the board view around a
 * roll. Each RollDice overload first decides where the result goes: a label, a DiceResult
 * callback, or neither. It then calls Enable and starts the die. SetValue reads dice.DiceResult at
 * the moment it is called and pushes that number to whichever label and callback are currently
 * stored. Disable mirrors Enable and hands rendering back to the board camera.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class DiceManager : SingletonMonoBehaviour<DiceManager>
    {

        [SerializeField]
        private Text labelValue;
        [SerializeField]
        private RollDice dice;
        [SerializeField]
        private Collider diceCollider;
        [SerializeField]
        private Camera diceCamera;
        [SerializeField]
        private Camera boardCamera;

        /// <summary>
        /// Set only by the callback overloads and cleared by the others; SetValue invokes it with
        /// the die's result.
        /// </summary>
        private DiceResult diceResult;

        public bool IsDiceRolling
        {
            get
            {
                return dice.isRolling;
            }
        }

        public void SetLabel(Text label)
        {
            labelValue = label;
        }

        /// <summary>
        /// Converts the die's current result to text for the stored label, if any, and passes the
        /// same integer to the stored callback, if any; with neither stored it does nothing.
        /// </summary>
        public void SetValue()
        {

            if (labelValue != null)
            {
                labelValue.text = "" + dice.DiceResult;
            }

            if (diceResult != null)
            {
                diceResult(dice.DiceResult);
            }

        }

        public void RollDice()
        {
            diceResult = null;
            Enable();
            dice.PlayDice();
        }

        public void RollDice(DiceResult dr, bool disableReset = false)
        {
            // The callback overloads reset the die and null the label, so SetValue reports only
            // through the callback.
            dice.ResetDice();
            labelValue = null;
            // The callback is kept after the roll. Later SetValue calls invoke it again until
            // a no-callback RollDice overload clears it.
            diceResult = new DiceResult(dr);

            Enable();
            dice.PlayDice(disableReset);
        }

        /// <summary>
        /// The label goes to the die rather than into labelValue, so SetValue still writes to any
        /// label stored earlier by SetLabel.
        /// </summary>
        public void RollDice(Text label)
        {
            diceResult = null;
            Enable();
            dice.PlayDice(label);
        }

        /// <summary>
        /// The label is handed to the die while labelValue is nulled, so SetValue only fires the
        /// callback; PlayDice receives false as its second argument.
        /// </summary>
        public void RollDice(Text label, DiceResult dr)
        {
            dice.ResetDice();
            labelValue = null;
            diceResult = new DiceResult(dr);

            Enable();
            dice.PlayDice(label, false);
        }

        /// <summary>
        /// Turns off the dice collider and dice camera, re-enables the board camera and deactivates
        /// the die; Enable sets the same three flags the opposite way.
        /// </summary>
        public void Disable()
        {
            diceCollider.enabled = false;
            diceCamera.enabled = false;
            boardCamera.enabled = true;
            dice.Desactive();
        }

        public void Enable()
        {
            diceCollider.enabled = true;
            diceCamera.enabled = true;
            boardCamera.enabled = false;
            dice.Active();
        }

        public void ResetDice(){
            dice.ForceReset();
        }

        public void EnableDiceCollider()
        {
            diceCollider.enabled = true;
        }

        public void DisableDiceCollider()
        {
            diceCollider.enabled = false;
        }

        // Delegate Method
        public delegate void DiceResult(int val);
    }
}
