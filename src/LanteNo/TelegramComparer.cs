namespace LanteNo
{
    using System.Collections.Generic;

    /// <summary>
    /// Ordena os telegramas pelo tempo de entrega, o mais cedo primeiro.
    /// </summary>
    public class TelegramComparer<T> : IComparer<T> where T : Telegram
    {
        public int Compare(T x, T y)
        {
            return x.DispatchTime.CompareTo(y.DispatchTime);
        }
    }
}
