/*
 * A card is a rank plus a flag for the spade queen. Two cards pair only when their ranks match and
 * neither is the spade queen, so the spade queen can never be discarded as part of a pair.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Card
{
    public CardRank Rank;
    public bool IsSpadeQueen;

    public Card(CardRank rank, bool isSpadeQueen = false)
    {
        this.Rank = rank;
        this.IsSpadeQueen = isSpadeQueen;
    }

    // Проверка, можно ли создать пару с другой картой
    public bool CanPairWith(Card other)
    {
        if (other == null)
        {
            return false;
        }
        
        return !this.IsSpadeQueen && !other.IsSpadeQueen && Rank == other.Rank;
    }

    // Для отладки
    public override string ToString()
    {
        // The flag is checked before the rank so the spade queen prints with its suit mark, even
        // though its rank is Queen.
        if (IsSpadeQueen)
        {
            return "♠Q";
        }
        
        return Rank switch
        {
            CardRank.Two => "2",
            CardRank.Three => "3",
            CardRank.Four => "4",
            CardRank.Five => "5",
            CardRank.Six => "6",
            CardRank.Seven => "7",
            CardRank.Eight => "8",
            CardRank.Nine => "9",
            CardRank.Ten => "10",
            CardRank.Jack => "J",
            CardRank.King => "K",
            CardRank.Tuz => "T",
            CardRank.Queen => "Q"
        };
    }
}
