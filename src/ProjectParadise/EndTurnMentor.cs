using System;

namespace ProjectParadise
{
    /// <summary>
    /// Mentor tip shown when the human player's turn ends: while the player's business card
    /// still lacks resources, the mentor reminds them to trade for them. The next step runs when
    /// the tip closes, or at once when there is nothing to say (or in the tutorial, which has its
    /// own tips).
    /// </summary>
    public static class EndTurnMentor
    {
        public static void ShowMentor(Player player, Action nextAction)
        {
            if (PersistentData.Instance.IsTutorial || player.MyBusinessCard == null || player.MyBusinessCard.IsCompleted())
            {
                nextAction();
                return;
            }

            MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "EndTurn"), 20f, nextAction, MentorType.TIP);
        }
    }
}
