/*
 * Checks Card pairing and printing: same ranks pair, other ranks and null do not, and the spade
 * queen pairs with no queen either way; ranks print as digits or one letter, and the spade queen
 * as ♠Q.
 */
using System.Linq;
using Xunit;
using static CardRank;

public class CardTests
{
    [Fact]
    public void CardsPairByRankAndTheSpadeQueenNever()
    {
        Assert.True(new Card(Jack).CanPairWith(new Card(Jack)));
        Assert.False(new Card(Jack).CanPairWith(new Card(King)));
        Assert.False(new Card(Jack).CanPairWith(null));
        Assert.False(new Card(Queen, true).CanPairWith(new Card(Queen)));
        Assert.False(new Card(Queen).CanPairWith(new Card(Queen, true)));
    }

    [Fact]
    public void ToStringShowsTheRank()
    {
        CardRank[] ranks = { Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, King, Tuz, Queen };
        Assert.Equal("2 3 4 5 6 7 8 9 10 J K T Q", string.Join(" ", ranks.Select(r => new Card(r))));
        Assert.Equal("♠Q", new Card(Queen, true).ToString());
    }
}
