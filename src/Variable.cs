namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// One optimization variable: the bounds of a linked number slider and whether it takes whole
    /// numbers only.
    /// </summary>
    public class Variable
    {
        public Variable(decimal lowerB, decimal upperB, bool integer)
        {
            LowerB = lowerB;
            UpperB = upperB;
            Integer = integer;
        }

        public decimal LowerB { get; }
        public decimal UpperB { get; }
        public bool Integer { get; }
    }
}
