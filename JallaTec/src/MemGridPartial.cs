/*
 * Holds a grid column, row and a cell's XML text.
 */
namespace JallaTec
{
    public struct MemGridPartial
    {
        public int Col;
        public int Row;
        public string XmlCell;
    }
}
