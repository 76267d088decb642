/*
 * Ten ordinal colour slots, One through Ten, for public events.
 */
namespace PriteTia.Models
{
    public enum PublicEventColor
    {
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten
    }
}
