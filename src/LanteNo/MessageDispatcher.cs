namespace LanteNo
{
    using System.Collections.Generic;
    using UnityEngine;

    public class MessageDispatcher
    {

        public const double SEND_MSG_IMMEDIATELY = 0.0;
        public const object NO_ADDITIONAL_INFO = null;
        public const int SENDER_ID_IRRELEVANT = -1;

        private List<Telegram> priorityQ;

        private MessageDispatcher()
        {
            priorityQ = new List<Telegram>();
        }

        private static MessageDispatcher instance = new MessageDispatcher();

        /// <summary>
        /// Entrega uma mensagem do tipo Telegram para o destino
        /// </summary>
        /// <param name="pReceiver">Referencia para o destino da mensagem</param>
        /// <param name="msg">Mensagem a ser entregue</param>
        private void Discharge(ref BaseGameEntity pReceiver, Telegram msg)
        {
            // Tenta entregar a mensagem para a finite state machine
            if (!pReceiver.HandleMessage(msg))
            {
            }
        }

        /// <summary>
        /// Retorna uma instancia da classe MessageDispatcher.
        /// Como esta classe foi declarada como Singleton nao e possivel
        /// utilizar um construtor para instancia-la, por isso, utiliza-se
        /// este metodo
        /// </summary>
        /// <returns>Instancia da classe MessageDispatcher</returns>
        public static MessageDispatcher Instance()
        {

            return instance;
        }

        /// <summary>
        /// Envia uma mensagem para o receptor de acordo com o tempo de tolerancia passado por parâmetro
        /// </summary>
        /// <param name="delay">Tempo em segundos. O tempo de entrega da mensagem para o receptor sera atrasado de acordo com este valor</param>
        /// <param name="sender">ID de quem enviou a mensagem</param>
        /// <param name="receiver">ID de quem recebera a mensagem</param>
        /// <param name="msg">Mensagem a ser enviada</param>
        /// <param name="extraInfo">Informacoes adicionais a serem enviadas com a mensagem</param>
        public void DispatchMessage(double delay, int sender, int receiver, MessageType msg, object extraInfo)
        {
            // Get a pointer to the receiver
            BaseGameEntity pReceiver = EntityManager.Instance().GetEntityFromID(receiver);

            // Make sure the receiver is valid
            if (pReceiver == null)
            {
                return;
            }

            // Create the telegram
            Telegram telegram = new Telegram(SEND_MSG_IMMEDIATELY, sender, receiver, msg, extraInfo);

            if (delay <= 0.0)
            {
                //"Discharge the message there and then!
                Discharge(ref pReceiver, telegram);
            }

            else
            {
                double CurrentTime = Time.time;

                // Set the telegram's dispatch time
                telegram.DispatchTime = CurrentTime + delay;

                // and put it in the queue
                priorityQ.Add(telegram);
            }
        }

        public void DispatchMessage(double delay, int sender, int receiver, MessageType msg, object extraInfo, MessageChannel channel)
        {
            BaseGameEntity pReceiver = EntityManager.Instance().GetEntityFromID(receiver);

            if(pReceiver == null)
            {
                return;
            }

            Telegram telegram = new Telegram(SEND_MSG_IMMEDIATELY, sender, receiver, msg, extraInfo, channel);

            if (delay <= 0.0)
            {
                Discharge(ref pReceiver, telegram);
            }

            else
            {
                double CurrentTime = Time.time;
                telegram.DispatchTime = CurrentTime + delay;
                priorityQ.Add(telegram);
            }
        }

        public void DispatchMessage(double delay, int sender, EntityType receiversType, MessageType msg, object extraInfo, bool includeSender)
        {
            List<BaseGameEntity> refList = EntityManager.Instance().GetListOfEntities();

            foreach(BaseGameEntity entity in refList)
            {
                if(entity.GetEntityType() == receiversType)
                {
                    if (entity.ID == sender && !includeSender)
                    {
                        continue;
                    }

                    else
                    {
                        DispatchMessage(delay, sender, entity.ID, msg, extraInfo);
                    }
                }
            }
        }

        public void DispatchMessage(double delay, int sender, MessageType msg, object extraInfo, bool includeSender, MessageChannel channel)
        {
            List<BaseGameEntity> refList = EntityManager.Instance().GetListOfEntities(channel);

            foreach(BaseGameEntity entity in refList)
            {
                if(entity.ID == sender && !includeSender)
                {
                    continue;
                }

                else
                {
                    DispatchMessage(delay, sender, entity.ID, msg, extraInfo);
                }
            }
        }

        public void DispatchDelayedMessages()
        {
            double CurrentTime = Time.time;

            List<Telegram> refList = priorityQ;
            TelegramComparer<Telegram> comparer = new TelegramComparer<Telegram>();
            refList.Sort(comparer);

            while (refList.Count > 0 && refList[0].DispatchTime < CurrentTime && refList[0].DispatchTime > 0)
            {
                Telegram telegram = refList[0];

                BaseGameEntity pReceiver = EntityManager.Instance().GetEntityFromID(telegram.Receiver);

                // A receiver unregistered while its telegram waited gets nothing.
                if (pReceiver != null)
                {
                    Discharge(ref pReceiver, telegram);
                }

                refList.RemoveAt(0);
            }
        }
    }
}
