/*
 * State for a CPU player in its strict mode. Entering it sets the PlayerCPU's debug label to BAD.
 * Incoming telegrams send offer-making and offer analysis to PlayerCPU's Bad methods, and
 * TURN_GOOD swaps in a new PlayerCPUGoodState. Execute, ExecuteInFixedUpdate and Exit do nothing.
 */
using ProjectParadise;
using UnityEngine;
using LanteNo;

namespace ProjectParadise
{
    public class PlayerCPUBadState : State
    {
        private PlayerCPU playerCPU = new PlayerCPU();

        public override void Enter(BaseGameEntity entity)
        {
            playerCPU = (PlayerCPU)entity;
            playerCPU.DebugLabel();
        }

        public override void Execute(BaseGameEntity entity)
        {
        }

        public override void ExecuteInFixedUpdate(BaseGameEntity entity)
        {
        }

        public override void Exit(BaseGameEntity entity)
        {
        }

        /// <summary>
        /// Finds the PlayerCPU through GetComponent on each message rather than using the field set
        /// in Enter, and returns false for every message type, handled or not.
        /// </summary>
        public override bool OnMessage(BaseGameEntity entity, Telegram message)
        {

            BaseGameEntity player = entity;
            switch (message.Message)
            {
                case MessageType.NO_MESSAGE:
                    break;
                case MessageType.TURN_GOOD:
                    player.ChangeState(new PlayerCPUGoodState());
                    break;
                case MessageType.MAKE_OFFER:
                    player.GetComponent<PlayerCPU>().MakeOfferBad();
                    break;
                case MessageType.ANALYZE_ALL_OFFERS:
                    player.GetComponent<PlayerCPU>().AnalyzeAllOffersBad();
                    break;
                case MessageType.CHECK_OFFER_LIST:

                    player.GetComponent<PlayerCPU>().CheckOfferList();
                    break;

                default:
                    break;
            }
            return false;
        }
    }

}
