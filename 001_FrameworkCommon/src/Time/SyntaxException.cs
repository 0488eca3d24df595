/*
 * Syntax errors raised while compiling dimension definitions. Static factories build each specific
 * case with a message, a SyntaxErrorCode and, where relevant, the offending text in ErrorDetail.
 * The plain constructors leave ErrorCode at its default value and ErrorDetail null. Both extra
 * properties are carried through serialization by GetObjectData and the protected constructor,
 * under the two key constants.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Time
{
    [Serializable]
    public class SyntaxException : DimensionEngineException
    {
        /// <summary>
        /// Keys under which ErrorCode and ErrorDetail are stored during serialization; the
        /// deserializing constructor reads the same names.
        /// </summary>
        private const string ERROR_CODE_KEY = "ERROR_CODE";
        private const string ERROR_DETAIL_KEY = "ERROR_DETAIL";

        public SyntaxErrorCode ErrorCode { get; private set; }

        public string ErrorDetail { get; private set; }

        public SyntaxException()
            : this("There is a problem with the syntax.")
        {
        }

        public SyntaxException(string message) : base(message) { }

        public SyntaxException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Restores ErrorCode from its stored integer form, and ErrorDetail as GetObjectData wrote
        /// it.
        /// </summary>
        protected SyntaxException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            int errorCode = info.GetInt32(ERROR_CODE_KEY);
            ErrorCode = (SyntaxErrorCode)errorCode;
            ErrorDetail = info.GetString(ERROR_DETAIL_KEY);
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, so the message and inner exception are kept alongside
            // the two extra values.
            base.GetObjectData(info, context);
            info.AddValue(ERROR_CODE_KEY, ErrorCode);
            info.AddValue(ERROR_DETAIL_KEY, ErrorDetail);
        }

        /// <summary>
        /// Wraps an arbitrary failure: ErrorCode keeps its default, and the inner exception holds
        /// the cause. Compile uses this for any exception that is not an engine exception.
        /// </summary>
        public static SyntaxException GeneralError(Exception exception)
        {
            return new SyntaxException("There is a problem with the syntax.", exception);
        }

        public static SyntaxException MissingOpeningBracket()
        {
            return new SyntaxException("Missing opening brackets in the expression string.")
            {
                ErrorCode = SyntaxErrorCode.MissingOpeningBracket
            };
        }

        public static SyntaxException MissingClosingBracket()
        {
            return new SyntaxException("Missing closing brackets in the expression string.")
            {
                ErrorCode = SyntaxErrorCode.MissingClosingBracket
            };
        }

        public static SyntaxException MissingDependentDimension(string dependentDimension)
        {
            // ErrorDetail holds the unresolved operand text, as passed by
            // BuildOperationExpression.
            return new SyntaxException("Dimension requires a custom dimension that doesn't exist yet.")
            {
                ErrorCode = SyntaxErrorCode.MissingDependentDimension,
                ErrorDetail = dependentDimension
            };
        }


        public static SyntaxException DuplicateDimensionName(string duplicateName)
        {
            return new SyntaxException("A Dimension by this name already exists.")
            {
                ErrorCode = SyntaxErrorCode.DuplicateDimensionName,
                ErrorDetail = duplicateName
            };
        }

        /// <summary>
        /// ErrorDetail holds the operator text as received.
        /// </summary>
        public static SyntaxException UnknownOperator(string @operator)
        {
            return new SyntaxException("An unknown operator was used.")
            {
                ErrorCode = SyntaxErrorCode.UnknownOperator,
                ErrorDetail = @operator
            };
        }

        /// <summary>
        /// ErrorDetail lists the duplicated IDs comma-separated, e.g. 4 and 7 give "4,7"; with a
        /// null array it stays null.
        /// </summary>
        public static SyntaxException DuplicateInstanceId(params int[] duplicates)
        {
            var exc = new SyntaxException("Duplicate Instance ID exists in Instances array.");
            exc.ErrorCode = SyntaxErrorCode.DuplicateInstanceId;
            if (duplicates != null)
            {
                exc.ErrorDetail = string.Join(",", duplicates.Select(d => d.ToString()));
            }
            return exc;
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId="DefaultInstance")]
        public static SyntaxException MissingDefaultInstance()
        {
            // Raised by QuickFailCheck when no definition contains the marker text.
            return new SyntaxException("No instance contains a definition of [Default Instance].")
            {
                ErrorCode = SyntaxErrorCode.MissingDefaultInstance
            };
        }
    }
}
