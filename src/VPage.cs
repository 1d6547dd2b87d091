/*
 * Pairs a PrintJob reference with an integer starting index, holding no logic.
 */
namespace IxriZa
{
    class VPage
    {
        public PrintJob Job;
        public int StartingIndex;
    }
}
