/*
 * State for a CPU player in its lenient mode, the one PlayerCPU.Start enters. Telegrams send
 * offer-making and offer analysis to PlayerCPU's Good methods, and TURN_BAD swaps in a new
 * PlayerCPUBadState, whose Enter sets the debug label. Its own Enter only stores the cast entity;
 * the per-frame hooks and Exit are empty.
 */
using UnityEngine;
using LanteNo;

namespace ProjectParadise
{
    public class PlayerCPUGoodState : State
    {
        private PlayerCPU playerCPU = new PlayerCPU();

        public override void Enter(BaseGameEntity entity)
        {
            playerCPU = (PlayerCPU)entity;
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
        /// As in the bad state, it finds PlayerCPU through GetComponent on each message and returns
        /// false in every case.
        /// </summary>
        public override bool OnMessage(BaseGameEntity entity, Telegram message)
        {

            BaseGameEntity player = entity;
            switch (message.Message)
            {
                case MessageType.NO_MESSAGE:
                    break;
                case MessageType.TURN_BAD:
                    player.ChangeState(new PlayerCPUBadState());
                    break;
                case MessageType.MAKE_OFFER:

                    player.GetComponent<PlayerCPU>().MakeOfferGood();
                    break;
                case MessageType.ANALYZE_ALL_OFFERS:

                    player.GetComponent<PlayerCPU>().AnalyzeAllOffersGood();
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
