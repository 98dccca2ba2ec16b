using System;

namespace ProjectParadise
{
    /// <summary>
    /// Mentor tip after a completed business has been shown on the player's territory: it
    /// comments on the territory's new sustainability state (the entry under
    /// Mentor/CompleteBusiness named after the CompletedState), happy when the territory is
    /// sustainable. The next step runs when the tip closes.
    /// </summary>
    public static class CompleteBusinessMentor
    {
        public static void ShowMentor(Player player, Action nextAction)
        {
            CompletedState state = player.MyBusinessCard.CompletedState;
            if (state == CompletedState.None)
            {
                nextAction();
                return;
            }

            MentorType type = state == CompletedState.Keep_Sustainable || state == CompletedState.Made_Sustainable ? MentorType.HAPPY : MentorType.TIP;
            MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "CompleteBusiness", state.ToString()), 20f, nextAction, type);
        }
    }
}
