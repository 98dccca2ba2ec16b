/*
 * Fills one ranking row with a player's picture, name, completed business and challenge counts,
 * talent, sustainable territories, total points, color frame and position, then shows the row.
 * ShowSlotOffline reads everything from a local Player object. ShowSlotOnline looks each value up
 * by Photon player through GameMultiplayerClient and GameManager, and its picture arrives through
 * a callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// Classe para os jogadores que representa o  slot no ranking.
    /// </summary>
    public class SlotRankingTalent : MonoBehaviour
    {
        [SerializeField]
        private Text nameValue;
        [SerializeField]
        private Text businessValue;
        [SerializeField]
        private Text talentValue;
        [SerializeField]
        private Text _sustainableTerritories;
        [SerializeField]
        private Text _challengeConcluded;
        [SerializeField]
        private Text _totalPoints;
        [SerializeField]
        private Text numberPosition;
        [SerializeField]
        private Image frame;
        [SerializeField]
        private Image avatarImage;

        /// <summary>
        /// Faz o setup do slot para o por do jogador.
        /// </summary>
        /// <param name="player">Player.</param>
        /// <param name="playerPosition">Player position.</param>
        public void ShowSlotOffline(Player player, int playerPosition)
        {
            avatarImage.sprite = player.Picture;
            nameValue.text = player.Name;
            // Concatenating with string.Empty turns each number into label text.
            businessValue.text = string.Empty + player.CompletedBusiness.Count;
            _challengeConcluded.text = string.Empty + player.CompletedChallenges.Count;
            talentValue.text = string.Empty + player.Talent;
            _sustainableTerritories.text = string.Empty + player.SustainableTerritories;
            _totalPoints.text = string.Empty + player.GetTotalPoints();
            // The player's color is a hex string that becomes the frame color.
            frame.color = Utils.HexToColor(player.Color);
            // A position of 2 is shown as "2º".
            numberPosition.text = playerPosition + "º";
            gameObject.SetActive(true);
        }

        public void ShowSlotOnline(ExitGames.Client.Photon.LoadBalancing.Player photonPlayer, int playerPosition)
        {
            // The sprite is set when the callback runs; until then the row keeps its previous
            // picture.
            GameManager.Instance.GetPlayerPicture(photonPlayer.ID, delegate (Sprite pic)
            {
                avatarImage.sprite = pic;
            });

            nameValue.text = GameMultiplayerClient.Instance.GetPlayerAvatarName(photonPlayer.ID);
            businessValue.text = string.Empty + GameMultiplayerClient.Instance.GetPlayerCompletedBusinessCount(photonPlayer);
            talentValue.text = string.Empty + GameMultiplayerClient.Instance.GetPlayerTalent(photonPlayer.ID);
            _sustainableTerritories.text = string.Empty + GameMultiplayerClient.Instance.GetSustainableTerritories(photonPlayer.ID);
            _challengeConcluded.text = string.Empty + GameMultiplayerClient.Instance.GetPlayerCompletedChallengeCount(photonPlayer);
            _totalPoints.text = string.Empty + GameMultiplayerClient.Instance.GetPlayerTotalPoints(photonPlayer);
            // Online players get their frame color from GameManager's lookup by player ID.
            frame.color = Utils.HexToColor(GameManager.Instance.GetColorOnline(photonPlayer.ID));
            numberPosition.text = playerPosition + "º";
            gameObject.SetActive(true);
        }
    }
}
