using Xunit;

public class CardTests
{
    [Fact]
    public void CardsPairByRankAndTheSpadeQueenNever()
    {
        Assert.True(new Card(CardRank.Jack).CanPairWith(new Card(CardRank.Jack)));
        Assert.False(new Card(CardRank.Jack).CanPairWith(new Card(CardRank.King)));
        Assert.False(new Card(CardRank.Queen, true).CanPairWith(new Card(CardRank.Queen)));
        Assert.False(new Card(CardRank.Queen).CanPairWith(new Card(CardRank.Queen, true)));
    }
}
