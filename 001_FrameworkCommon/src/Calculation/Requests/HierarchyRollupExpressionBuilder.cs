/*
 * Builds a text expression that rolls weighted data columns up into one value, as either a
 * weighted sum or a null-aware weighted average. Callers register columns with Add, set
 * Aggregation, then call GetExpression, which joins a numerator, an optional denominator and, for
 * Average, an all-null guard. Each part formats one term per registered column and joins the terms
 * in parenthesised groups of at most 100.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

#endregion

namespace Framework.Common.Calculation.Requests
{
    public class HierarchyRollupExpressionBuilder
    {
        /// <summary>
        /// Each numerator term counts a null column as 0 and scales it by its weight, e.g. column A
        /// with weight 2 gives IIF([A] IS NULL, 0, [A] * 2).
        /// </summary>
        private const string ROLLUP_NUMERATOR_TERM_FORMAT = "IIF([{0}] IS NULL, 0, [{0}] * {1})";
        private const string ROLLUP_NUMERATOR_TERM_OPERATOR = "+";
        private const string ROLLUP_NUMERATOR_FORMAT = "({0})";

        /// <summary>
        /// Each denominator term adds 1 for every non-null column, so the sum is the count of
        /// columns that have a value.
        /// </summary>
        private const string AVERAGE_DENOMINATOR_TERM_FORMAT = "IIF([{0}] IS NULL,0,1)";
        private const string AVERAGE_DENOMINATOR_OPERATOR = "+";
        /// <summary>
        /// If no column has a value the count is 0, so the divisor falls back to 1 to avoid
        /// dividing by zero.
        /// </summary>
        private const string AVERAGE_DENOMINATOR_FORMAT = "IIF({0}<>0,{0},1)";

        /// <summary>
        /// For Average the whole result becomes NULL when every column is null, instead of 0
        /// divided by 1.
        /// </summary>
        private const string AVERAGE_VALUE_CHECK_FORMAT = "IIF({0},NULL,{1})";
        private const string AVERAGE_VALUE_NULL_FORMAT = "[{0}] IS NULL";
        private const string AVERAGE_VALUE_NULL_OPERATOR = " AND ";

        /// <summary>
        /// Caps how many terms share one pair of parentheses, so long expressions are split into
        /// groups.
        /// </summary>
        private const int DEFAULT_NUMBER_OF_TERMS_IN_GROUP = 100;
        /// <summary>
        /// Name and weight pairs, kept in the order added; duplicates are not rejected, and weights
        /// are kept as text.
        /// </summary>
        private readonly List<Tuple<string, string>> _dataColumnNamesWeights;

        public AggregationType Aggregation { get; set; }

        public HierarchyRollupExpressionBuilder()
        {
            _dataColumnNamesWeights = new List<Tuple<string, string>>();
            Aggregation = AggregationType.Sum;
        }

        public void Add(string dataColumnName)
        {
            if (String.IsNullOrWhiteSpace(dataColumnName))
            {
                throw new ArgumentNullException("dataColumnName");
            }
            // A column added without a weight gets a weight of one.
            Add(dataColumnName, "1");
        }

        public void Add(string dataColumnName, string dataColumnWeight)
        {
            if (String.IsNullOrWhiteSpace(dataColumnName))
            {
                throw new ArgumentNullException("dataColumnName");
            }

            // A request weight may not be specified as an empty string (whitespace included).
            if (String.IsNullOrWhiteSpace(dataColumnWeight))
            {
                // A blank or whitespace weight is treated as one.
                dataColumnWeight = "1";
            }
            else
            {
                // A request weight specified as an expression is a fairly rare case; typically
                // it is just a simple value, with internationalization maintained through
                // InvariantCulture. But just in case, we'll make sure numbers are invariant - 
                // yes, I know this isn't as straighforward as we really want (e.g. doesn't
                // ignore whitespace), but it works for our needs.
                var weight = Decimal.One;

                var numberFormat = CultureInfo.InvariantCulture.NumberFormat;
                var numberStyle = NumberStyles.Float;
                // The invariant group separator (a comma) is turned into the decimal point before
                // parsing. For example, "0,5" becomes "0.5", and "1,000" becomes "1.000", which
                // Decimal keeps as 1.000.
                dataColumnWeight = dataColumnWeight.Replace(numberFormat.NumberGroupSeparator, numberFormat.NumberDecimalSeparator);
                // Text that does not parse, such as an expression, is kept as it is after the
                // separator swap.
                if (Decimal.TryParse(dataColumnWeight, numberStyle, CultureInfo.InvariantCulture, out weight))
                {
                    dataColumnWeight = weight.ToString(CultureInfo.InvariantCulture);
                }
            }
            _dataColumnNamesWeights.Add(new Tuple<string, string>(dataColumnName, dataColumnWeight));
        }

        public string GetExpression()
        {
            string expressionNumerator = GetExpressionNumerator();
            string expressionDenominator = GetExpressionDenominator();

            // Sum and None have no denominator, so their result is the numerator alone.
            string fullExpression = (expressionDenominator == null)
                                        ? expressionNumerator
                                        : string.Format("({0})/({1})", expressionNumerator, expressionDenominator);

            fullExpression = AddAverageNullCheck(fullExpression);
            return fullExpression;
        }

        private string GetExpressionNumerator()
        {
            // None, or a builder with no columns, yields the constant "(0)".
            var numerator = "0";
            if (Aggregation != AggregationType.None)
            {
                if (_dataColumnNamesWeights.Count > 0)
                {
                    numerator = GetJoinedExpressionTerms(ROLLUP_NUMERATOR_TERM_FORMAT, ROLLUP_NUMERATOR_TERM_OPERATOR);
                }
            }
            return String.Format(ROLLUP_NUMERATOR_FORMAT, numerator);
        }

        private string GetExpressionDenominator()
        {
            if (Aggregation == AggregationType.None)
            {
                return null;
            }

            if (Aggregation == AggregationType.Sum)
            {
                return null;
            }

            // With no columns, Average gets no denominator here; AddAverageNullCheck then replaces
            // the whole expression with "(NULL)".
            if (_dataColumnNamesWeights.Count == 0)
            {
                return null;
            }

            if (Aggregation == AggregationType.Average)
            {
                var denominator = GetJoinedExpressionTerms(AVERAGE_DENOMINATOR_TERM_FORMAT, AVERAGE_DENOMINATOR_OPERATOR);
                return String.Format(AVERAGE_DENOMINATOR_FORMAT, denominator);
            }

            // Any Aggregation value other than None, Sum or Average reaches this line and throws.
            throw new CalculationException(String.Format("Unsupported rollup type: {0}.", Aggregation));
        }

        private string GetJoinedExpressionTerms(string termFormat, string termOperator)
        {
            // Formats each pair into termFormat, with the name as {0} and the weight as {1}.
            return ConcatenateAndGroupTerms(
                _dataColumnNamesWeights.Select(tup => string.Format(termFormat, tup.Item1, tup.Item2)),
                termOperator);
        }

        private string AddAverageNullCheck(string expression)
        {
            if (Aggregation != AggregationType.Average)
            {
                return expression;
            }

            if (_dataColumnNamesWeights.Count == 0)
            {
                return "(NULL)";
            }

            var isNulls = GetJoinedExpressionTerms(AVERAGE_VALUE_NULL_FORMAT, AVERAGE_VALUE_NULL_OPERATOR);
            return string.Format(AVERAGE_VALUE_CHECK_FORMAT, isNulls, expression);
        }

        private static string ConcatenateAndGroupTerms(IEnumerable<string> terms, string concatenationOperator)
        {
            return ConcatenateAndGroupTerms(terms, concatenationOperator, DEFAULT_NUMBER_OF_TERMS_IN_GROUP);
        }

        /// <summary>
        /// Joins the terms with the operator and wraps every run of numberOfTermsInGroup terms in
        /// parentheses. For example, terms a, b and c with group size 2 give "(a + b) + (c)".
        /// </summary>
        public static string ConcatenateAndGroupTerms(IEnumerable<string> terms, string concatenationOperator, int numberOfTermsInGroup)
        {
            if (numberOfTermsInGroup < 1)
            {
                throw new ArgumentException("Must have at least one term in a group.", "numberOfTermsInGroup");
            }

            if (String.IsNullOrWhiteSpace(concatenationOperator))
            {
                throw new ArgumentNullException("concatenationOperator");
            }

            // A null or empty sequence yields an empty string.
            var termsArray = (null == terms) ? null : terms.ToArray();
            int totalTerms = (null == termsArray) ? 0 : termsArray.Length;

            var result = String.Empty;
            if (totalTerms > 0)
            {
                // e.g. " + "
                var groupedDelimiter = String.Format(" {0} ", concatenationOperator);

                var strBuilder = new StringBuilder();
                var termNumber = 1;
                for (var termIndex = 0; termIndex < termsArray.Length; ++termIndex)
                {
                    // A value of zero marks the last term of a group. The delimiter after that
                    // term is then written after the closing parenthesis instead of inside it.
                    var groupPosition = termNumber % numberOfTermsInGroup;
                    if ((termNumber - 1) % numberOfTermsInGroup == 0)
                    {
                        strBuilder.Append("(");
                    }
                    strBuilder.Append(termsArray[termIndex]);
                    if ((termNumber < totalTerms) && (groupPosition > 0))
                    {
                        strBuilder.Append(groupedDelimiter);
                    }
                    if ((termNumber % numberOfTermsInGroup == 0) || (termNumber == totalTerms))
                    {
                        strBuilder.Append(")");
                        if (termNumber < totalTerms)
                        {
                            strBuilder.Append(groupedDelimiter);
                        }
                    }
                    ++termNumber;
                }
                result = strBuilder.ToString();
            }
            return result;
        }
    }
}
