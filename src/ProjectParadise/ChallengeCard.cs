using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// Base for challenge cards. CheckCompleted returns false here, so a subclass must override it
    /// before the challenge can ever finish.
    /// </summary>
    public class ChallengeCard : BaseCard
    {

        /// <summary>
        /// Valor que será atribuído ao finalizar o desafio
        /// </summary>
        protected int _gold;

        /// <summary>
        /// Estado do desafio
        /// </summary>
        protected bool _completed;

        /// <summary>
        /// Duração limite para conclusão deste desafio
        /// </summary>
        protected GameTypeObject.GameType _duration;

        public bool IsCompleted
        {
            get { return _completed; }
        }

        public int Gold
        {
            get { return _gold; }
            set { _gold = value; }
        }

        /// <summary>
        /// Deck compares this with &lt;= against the game duration, so the enum order decides which
        /// challenges fit.
        /// </summary>
        public GameTypeObject.GameType Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public virtual bool CheckCompleted()
        {
            return false;
        }

    }
}
