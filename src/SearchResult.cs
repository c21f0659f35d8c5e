namespace UnderGradFlash
{
    /// <summary>
    /// A card face whose text matched a search.
    /// </summary>
    public class SearchResult
    {
        public CardGroup CardGroup { get; set; }

        public CardSet CardSet { get; set; }

        public Card Card { get; set; }

        public CardFace CardFace { get; set; }

        public string Text { get; set; }
    }
}
