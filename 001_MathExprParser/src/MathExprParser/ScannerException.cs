using System;

namespace MathExprParser
{
    /// <summary>
    /// Thrown for formulas shorter than three characters and for variable signs not found in
    /// Variables.
    /// </summary>
    [Serializable]
    public class ScannerException : Exception
    {
        /// <summary>
        /// Scanner Exception
        /// </summary>
        public ScannerException() { }
        /// <summary>
        /// Scanner Exception
        /// </summary>
        public ScannerException(string message) : base(message) { }
        /// <summary>
        /// Scanner Exception
        /// </summary>
        public ScannerException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Scanner Exception
        /// </summary>
        protected ScannerException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
