namespace MathExprParser
{
    /// <summary>
    /// Sign is matched against single formula characters; Value is looked up at resolve time.
    /// </summary>
    public class Variable
    {
        public Variable(char Sign, decimal Value)
        {
            this.Sign = Sign;
            this.Value = Value;
        }
        /// <summary>
        /// Signum (Kürzel der Variable)
        /// </summary>
        public char Sign { get; internal set; }
        /// <summary>
        /// Wert der Variable
        /// </summary>
        public decimal Value { get; internal set; }
    }
}
