using System;
using System.Collections.Generic;

namespace MathExprParser
{
    /// <summary>
    /// Thrown when the tokens do not reduce to one value, an operator lacks a neighbour, or an
    /// operator has no arithmetic case.
    /// </summary>
    [Serializable]
    public class ParserException : Exception
    {
        /// <summary>
        /// Parser Exception
        /// </summary>
        public ParserException() { }
        /// <summary>
        /// Parser Exception
        /// </summary>
        public ParserException(string message) : base(message) { }
        /// <summary>
        /// Parser Exception
        /// </summary>
        public ParserException(string message, List<Object> tokens) : base(message) {

        }
        /// <summary>
        /// Parser Exception
        /// </summary>
        public ParserException(string message, Object left, Operand op, Object right) : base(message) { }
        /// <summary>
        /// Parser Exception
        /// </summary>
        public ParserException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Parser Exception
        /// </summary>
        protected ParserException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
