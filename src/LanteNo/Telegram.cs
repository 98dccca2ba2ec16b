/*
 * Message record passed between entities: sender and receiver IDs, a MessageType, an optional
 * payload, a channel and a dispatch time in seconds. Two telegrams are equal when sender, receiver
 * and message match and their dispatch times differ by less than smallestDelay. The == and !=
 * operators build on that with null handling. The < and > operators order by dispatch time but
 * return false for telegrams that count as equal.
 */
namespace LanteNo
{

    public class Telegram
    {
        /// <summary>
        /// Tolerance window in seconds for Equals: times 10.0 and 10.2 match, but 10.0 and 10.3 do
        /// not.
        /// </summary>
        const double smallestDelay = 0.25;

        private int sender;

        public int Sender
        { get { return sender; } set { sender = value; } }

        private int receiver;
        
        public int Receiver
        { get { return receiver; } set { receiver = value; } }

        private MessageType message;

        public MessageType Message
        { get { return message; } set { message = value; } }

        private double dispatchTime;

        public double DispatchTime
        { get { return dispatchTime; } set { dispatchTime = value; } }

        private object extraInfo;

        public object ExtraInfo
        { get { return extraInfo; } set { extraInfo = value; } }

        /// <summary>
        /// Set only by the constructors; no property exposes it.
        /// </summary>
        private MessageChannel channel;

        public Telegram(double pDispatchTime, int pSender, int pReceiver, MessageType pMessage, object pExtraInfo) : this(pDispatchTime, pSender, pReceiver, pMessage, pExtraInfo, MessageChannel.BROADCAST_CHANNEL)
        {
        }

        public Telegram(double pDispatchTime, int pSender, int pReceiver, MessageType pMessage, object pExtraInfo, MessageChannel pChannel)
        {
            sender = pSender;
            receiver = pReceiver;
            message = pMessage;
            dispatchTime = pDispatchTime;
            extraInfo = pExtraInfo;
            channel = pChannel;
        }

        /// <summary>
        /// The default telegram uses -1 for its time and both IDs, and carries no message or
        /// payload.
        /// </summary>
        public Telegram() : this(-1, -1, -1, MessageType.NO_MESSAGE, null)
        {
        }

        public override bool Equals(object pMsg)
        {
            Telegram msg = (Telegram)pMsg;

            // The channel and payload are ignored, so telegrams that differ only in those count as
            // equal.
            return System.Math.Abs(DispatchTime - msg.DispatchTime) < smallestDelay &&
                    Sender == msg.Sender &&
                    Receiver == msg.Receiver &&
                    Message == msg.Message;
        }
   
        //needed despite did not want to override.
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public static bool operator ==(Telegram msg1, Telegram msg2)
        {
            // The reference check comes first, so null == null is true and one null is false
            // without calling Equals.
            return object.ReferenceEquals(msg1, msg2) || (!object.ReferenceEquals(msg1, null) && !object.ReferenceEquals(msg2, null) && msg1.Equals(msg2));
        }

        public static bool operator !=(Telegram msg1, Telegram msg2)
        {
            return !(msg1 == msg2);
        }

        public static bool operator <(Telegram msg1, Telegram msg2)
        {
            // Because equality tolerates smallestDelay, 10.0 < 10.2 is false even though the times
            // differ.
            if (msg1 == msg2)
            {
                return false;
            }

            return msg1.DispatchTime < msg2.DispatchTime;
        }

        public static bool operator >(Telegram msg1, Telegram msg2)
        {
            if (msg1 == msg2)
            {
                return false;
            }

            return msg1.DispatchTime > msg2.DispatchTime;
        }
    }
}
