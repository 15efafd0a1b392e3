/*
 * Represents a game record as a tree of display pieces: plain text, numbered move entries, and
 * groups of alternative lines whose entries can hold further groups.
 */
namespace Rendario.Chess.Gamer
{
    public class ElementData
    {
        public string Text;

        public ElementData(string text)
        {
            Text = text;
        }
    }

    public class MoveElementData : ElementData
    {
        public int Counter;

        public MoveElementData(string text, int counter) : base(text)
        {
            Counter = counter;
        }

    }

    public class VariantsElementData : ElementData
    {
        public ElementData[][] Variants;

        public VariantsElementData(int numVariants) : base(null)
        {
            Variants = new ElementData[numVariants][];
        }

        /// <summary>
        /// True only for at most three lines, none containing a nested group; a group with no lines
        /// counts as simple.
        /// </summary>
        public bool IsSimple()
        {
            if (Variants.Length > 3) return false;

            for (int i = 0; i < Variants.Length; i++)
                for (int j = 0; j < Variants[i].Length; j++)
                    if (Variants[i][j] is VariantsElementData)
                        return false;

            return true;
        }
    }
}
