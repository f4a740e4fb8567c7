using System;

namespace MathExprParser
{
    /// <summary>
    /// Thrown when the contents of a bracket pair cannot be cut out of the token list, such as a
    /// close bracket that comes before every open bracket.
    /// </summary>
    [Serializable]
    public class BracketException : Exception
    {
        /// <summary>
        /// Bracket Exception
        /// </summary>
        public BracketException() { }
        /// <summary>
        /// Bracket Exception
        /// </summary>
        public BracketException(string message) : base(message) { }
        /// <summary>
        /// Bracket Exception
        /// </summary>
        public BracketException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Bracket Exception
        /// </summary>
        protected BracketException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
