// Ranks in the order of Card.ToString; values 2..13 are dealt in pairs, Queen only as the spade queen.
public enum CardRank
{
    Two = 2,
    Three,
    Four,
    Five,
    Six,
    Seven,
    Eight,
    Nine,
    Ten,
    Jack,
    King,
    Tuz,
    Queen
}
