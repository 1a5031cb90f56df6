/*
 * Contract for showing a text message for a long or short time.
 */
using Xamarin.Forms;


namespace TalvaTia
{
    public interface iMessage
    {
        void LongTime(string Message);
        void ShortTime(string Message);
    }
}
